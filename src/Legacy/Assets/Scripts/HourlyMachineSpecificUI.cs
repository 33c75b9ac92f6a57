using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class HourlyMachineSpecificUI : BaseMachineSpecificUI
{
    public MultiStateImageButton SpinImageButton;
    public tk2dUIItem InfoButton;
	public tk2dUIItem LobbyButton;
	public tk2dUIItem UnlockBonusSessionButton;
	public tk2dTextMesh UpgradeResource;
	public tk2dTextMesh SecondaryResource;

    public CountdownTimer SessionTimer;
	
	private HourlyBonusMachineRoot Root;

	private double energy;
	private double upgradetokens;

	private Sequence TokensTween;
	private Sequence EnergyTween;

	public GameObject FlyupTextWin;

	public List<tk2dSprite> FadeOutOverlays;

    public double Energy
    {
        get { return energy; }
        set {
            energy = value;
            UpdateEnergyText(energy);
        }
    }

    public double UpgradeTokens
    {
        get { return upgradetokens; }
        set
        {
            upgradetokens = value;
            UpdateTokensText(upgradetokens);
        }
    }

    public override void Init()
    {
        base.Init();

		LobbyButton.OnUp += UI.GotoLobby;

		//remove bet buttons
		BetAddButton.gameObject.SetActive(false);
		BetSubtractButton.gameObject.SetActive(false);

		//fill the starting resources so a rollup can happen
		if( UpgradeResource != null ) {
			UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
			upgradetokens = UserManager.Instance.User.GetResource("UpgradeTokens").Count;
		}

		if( SecondaryResource != null ) {
			ResourceConfig SecondaryResourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
			if( SecondaryResourceConfig != null ) {
				Energy = UserManager.Instance.User.GetResource( SecondaryResourceConfig.ResourceName ).Count;
			}
		}
    }
    
    /// <summary>
    /// For the time being, the config driven bet steps are ignored
    /// </summary>
    /// <param name="canIncrease">If set to <c>true</c> [can increase].</param>
    /// <param name="canDecrease">If set to <c>true</c> [can decrease].</param>
    public override void UpdateBetButton(bool canIncrease, bool canDecrease)
    {
    }

    public override string GetType()
    {
        return string.Empty;
    }


	//separated this out to be controlled by the result event.
	public void UpdateResources() {
		//update the resource as well
		if( UpgradeResource != null ) {
			double dtokens = UserManager.Instance.User.GetResource("UpgradeTokens").Count;
			if (dtokens > Util.ParseCreditFormat(UpgradeResource.text)) {
				TokensTween = new Sequence();
				TokensTween.Append(HOTween.To( this, 0.5f, new TweenParms().Prop("UpgradeTokens", new PlugDouble(dtokens)).Ease( EaseType.Linear)));
				TokensTween.Play();
			} else {
				UpgradeResource.text = dtokens.ToString();
			}
		}

		if( SecondaryResource != null ) {
			double durbans = UserManager.Instance.User.GetResource("Energy").Count;
			if (durbans > Util.ParseCreditFormat(SecondaryResource.text)) {
				EnergyTween = new Sequence();
				EnergyTween.Append(HOTween.To( this, 0.5f, new TweenParms().Prop("Energy", new PlugDouble(durbans)).Ease( EaseType.Linear)));
				EnergyTween.Play();
			} else {
				SecondaryResource.text = durbans.ToString();
			}
		}
	}

	public void UpdateTokensText(double tokens) {
		if( UpgradeResource != null ) {
			UpgradeResource.text = Util.CreditFormat(tokens, false, false, Util.DecimalFormat.NoDecimals);
			UpgradeResource.Commit();
		}
	}
		
	public void UpdateEnergyText(double energy) {
		if( SecondaryResource != null ) {
			SecondaryResource.text = Util.CreditFormat(energy, false, false, Util.DecimalFormat.NoDecimals);
			SecondaryResource.Commit();
		}
	}

	public override void UpdateCredits(double value, bool instant = false, bool UseBetAmount = false)
	{
        if(CreditTween != null)
        {
            CreditTween.Complete();
            CreditTween = null;
        }
        
		double speed = UserManager.Instance.User.BetAmount;
		double winDif = value - Credits;
		double rollSpeedMultiplier = winDif / speed;
		
        //--- The fastest spin can take rather long amounts of time too.  
        //--- Make a "max spin to credit speed" to make sure large spins aren't slow...
        if (rollSpeedMultiplier > 10) {
			speed = (winDif / 10);
		}
		
		if( UseBetAmount || instant )
		{
			if (value < Credits || instant)
			{
				Credits = value;
			}
			else
			{
                float rollupTime = GetRollupSecondsForMultiplier(winDif / UserManager.Instance.User.BetAmount, SlotConfig);

                if(rollupTime > 0) // overridden
                {
                    CreditTween = HOTween.To(this, rollupTime, new TweenParms().Prop("Credits", new PlugDouble(value)).Ease(EaseType.Linear));
                }
                else // normal
                {
                    CreditTween = HOTween.To(this, (float)speed, new TweenParms().Prop("Credits", new PlugDouble(value)).SpeedBased());
                }
			}
		}
		else
		{
			rollSpeedMultiplier = 5 + (winDif / 60000); //--- Takes 30 seconds to roll 1,750,000... (so if winnings are less than that it would roll through at least that fast) but for large numbers, it would be slow
			if (rollSpeedMultiplier > 10){
				rollSpeedMultiplier = 10;
			}
			CreditTween = HOTween.To(this, (float)rollSpeedMultiplier, new TweenParms().Prop("Credits", new PlugDouble(value)).Ease(EaseType.Linear));
		}
	}
    public override void CompleteUpdateCredits()
    {

        if (CreditTween != null)
        {
            CreditTween.Complete();
        }
    }

	public override void UpdateWin(double value, bool delta = false, bool instant = false)
	{
		delta = true; //hourly bonus always uses a delta to the win amount so that if you get one subgame in a round and then another, the final win amount will be the sum

        if (WinTween != null)
        {
            WinTween.Complete();
        }

        double newWin = 0;
        if (!delta)
        {
            newWin = value;
        }
        else
        {
            newWin = Win + value;
        }

		if (value > 0 && FlyupTextWin != null) {
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(FlyupTextWin);
			go.GetComponent<FlyupText>().HourlyMode = true;
			go.GetComponent<FlyupText>().Fire( Util.CreditFormat(value, false, false, Util.DecimalFormat.NoDecimals), new Vector3(9f,-15,30));
		}


        WinAmount = newWin;

        if (newWin < Win || instant) //--- when user.hourlyWinnings goes to 0 at the begining of the bonus round, we don't want the display to roll down on top of the new round displaying 0s
        {
            Win = newWin;
        }
        else
        {
            float rollupTime = GetRollupSecondsForMultiplier(newWin / UserManager.Instance.User.BetAmount, SlotConfig);
            UpdateWinManual(value, delta, instant, rollupTime);
        }
	}

    public override void UpdateWinManual(double value, bool delta = false, bool instant = false, float manualTime = 0)
    {
        if (WinTween != null)
        {
            WinTween.Complete();
        }

        double newWin = 0;
        if (!delta)
        {
            newWin = value;
        }
        else
        {
            newWin = Win + value;
        }

        if (manualTime > 0)
        {
            WinTween = new Sequence();
            WinTween.Append(HOTween.To(this, manualTime, new TweenParms().Prop("Win", new PlugDouble(newWin)).Ease(EaseType.Linear)));
            WinTween.Play();
        }
        else
        {
            double speed = UserManager.Instance.User.BetAmount;
            double winDif = newWin;
            double rollSpeedMultiplier = winDif / speed;
            //--- The fastest spin can take rather long amounts of time too.  
            //--- Make a "max spin to win speed" to make sure large spins aren't slow...
            if (rollSpeedMultiplier > 1.5)
            {
                speed = (winDif / 1.5);
            }
            UXConfig overrides = Engine.PlatformConstants.GetConfig<UXConfig>();
            if (overrides != null && overrides.VariableWinSpeed)
            {
                speed = UserManager.Instance.User.BetAmount;
            }
            WinTween = new Sequence();
            WinTween.Append(HOTween.To(this, (float)speed, new TweenParms().Prop("Win", new PlugDouble(newWin)).SpeedBased()));
            WinTween.Play();
        }
        UpdateResources();
    }

    public override void CompleteUpdateWin()
    {
        if (WinTween != null)
        {
            WinTween.Complete();
        }

		if (TokensTween != null) {
			TokensTween.Complete();
		}
		if (EnergyTween != null) {
			EnergyTween.Complete();
		}
    }

    public override void UpdateCreditText(double credits) {
        CreditDisplay.text = Util.CreditFormat(credits, false, false, Util.DecimalFormat.NoDecimals);
        CreditDisplay.Commit();
    }
    public override void UpdateWinText(double win) {
        WinDisplay.text = Util.CreditFormat(win, false, false, Util.DecimalFormat.NoDecimals);
        WinDisplay.Commit();
    }
    public override void UpdateBetText(double bet) {

        string betDisplay = Util.CreditFormat(bet, false, false, Util.DecimalFormat.NoDecimals);
        BetDisplay.text = betDisplay;
        BetDisplay.Commit();
    }

	// Fading members
	public float GameVolume {
		get { return AudioListener.volume; }
		set { AudioListener.volume = value; }
	}
	public float FadeOutTime {
		get;
		set;
	}
	
	// Meant to be used with StartCoroutine
	public IEnumerator BeginFadeOut(float fadeOutTime=0.5f) {
		FadeOutTime = fadeOutTime;

		if( FadeOutOverlays != null && FadeOutOverlays.Count > 0 ) {
			foreach( tk2dSprite fadeOutOverlay in FadeOutOverlays ) {
				fadeOutOverlay.gameObject.SetActive(true);
				HOTween.To (fadeOutOverlay, fadeOutTime, new TweenParms().Prop ("color", Color.black).Ease(EaseType.Linear));
			}
		}
		
		bool audioEnabled = !UserManager.Instance.User.MuteAll;
		var startVolume = AudioListener.volume;
		if( audioEnabled ) {
			HOTween.To(this,fadeOutTime, new TweenParms().Prop("GameVolume", 0).Ease(EaseType.Linear));
		}

		yield return new WaitForSeconds(fadeOutTime + 0.1f);

		if( audioEnabled ) {
			UnityRunner.Instance.QueueAction(()=> {
				AudioListener.volume = startVolume;
			});
		}
	}
}
