using Engine;
using Holoville.HOTween.Core;
using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Generic Progressive Jackpot GUI that simply listens to UserManager events for jackpot increase and
/// displays the jackpot award GUI.
/// </summary>
public class ProgressiveJackpotMachineGUI : MonoBehaviour 
{
   
	public Transform RewardTweenStart;
    public Transform RewardTweenEnd;
	private Action m_onCollectClickAction;
	private SlotConfig m_slotConfig;

	public tk2dUIItem CollectButton;
	public tk2dTextMesh JackpotAmount;
	public GameObject WinLights;

	private SimpleSound m_sound;	
	private Vector3 m_collectButtonEndPostion;

	public tk2dUIItem ShowBestSelectButton;
	private UILogic m_ui; // controller


	/// <summary>
	/// Initializes the jackpot machine GUI to display (from gameConfig.xml)
	/// </summary>
	/// <param name="slotConfig"></param>
	public void Init(SlotConfig slotConfig)
	{
		m_slotConfig = slotConfig;
		m_sound = new SimpleSound(slotConfig.Name);
		m_collectButtonEndPostion = CollectButton.transform.localPosition;
		CollectButton.transform.localPosition = Vector3.zero;
		CollectButton.gameObject.SetActive(false);
		CollectButton.OnDown += OnClicked; 

		if (ShowBestSelectButton != null) {
			ShowBestSelectButton.OnClick += ShowBetSelect;
		}

        m_ui = FindObjectOfType<UILogic>();
	}

	private void ShowBetSelect() {		
        if (m_ui != null) {
            m_ui.ShowProgressiveJackpotDialog(m_slotConfig);
        }			
	}

	public void UpdateJackpot(double jackpotAmount)
	{
		// Update the jackpotAmount on the UI
		JackpotAmount.text = string.Format("{0:n0}", jackpotAmount);
	}

	public void ShowProgressiveJackpotWin(System.Action onComplete)
	{        
		// Set the CollectButton to Start to tween it from here
		CollectButton.transform.position = Vector3.zero;
		CollectButton.gameObject.SetActive(true);
		m_onCollectClickAction = onComplete;
		m_sound.Play(Sound.Jackpot, false, 0);
		
		if (WinLights != null) {
			WinLights.SetActive(true);
		}

		var currentCollectButton = CollectButton; // store local variable in case the GUI is destroyed before end animation
		HOTween.To(transform, 0.5f,
            new TweenParms().Prop("localPosition", RewardTweenEnd.localPosition)
			.Ease(EaseType.EaseInSine)
            .OnComplete(() =>
                        	{
                        	    if (currentCollectButton != null)
                        	    {
                            	    // Show Modal Darken
									if (m_ui != null) {
										m_ui.ShowModalBG();
									}

									HOTween.To(currentCollectButton.transform, 0.5f,
                            	        new TweenParms().Prop("localPosition", m_collectButtonEndPostion)
                                    	    .Ease(EaseType.EaseInSine));
                        	    }
                        	    else if (onComplete != null)
                        	    {
                            	    onComplete();
                        	    }
                        	}));
	}

	public void HideProgressiveJackpotWin(System.Action onComplete)
	{
		m_sound.Play(Sound.Jackpot, false, 2);

		if (WinLights != null) {
			WinLights.SetActive(false);
		}

		HOTween.To(transform, 0.5f,
           new TweenParms().Prop("localPosition", RewardTweenStart.localPosition)
                                  .Ease(EaseType.EaseOutSine)
                                  .OnComplete(()=>
                                          	{
                                          	    if (onComplete != null)
                                          	    {
                                              	    onComplete();
                                          	    }
                                          	}));
	
	}

	private void OnClicked()
	{
        // If DDEcon is off, start the slot audio for the rollup.
		if (UserManager.Instance.GetDDEconStatus() == DDEconStatus.Off)
		{
            JackpotVisualConfig config = PlatformConstants.GetConfig<JackpotVisualConfig>();
		    int rollUpTime = config != null? config.JackpotDrainTime : 10; //roll up time of 10 was considered safe by us in StB
		    SlotsAudioManager.Instance.Loop("Jackpot_rollup", m_slotConfig.Name, 0, rollUpTime, 5);
		}

		if (m_ui != null)
		{
			m_ui.HideModalBG();
		}

		CollectButton.gameObject.SetActive(false);
        
		if (m_onCollectClickAction != null)
		{
			m_onCollectClickAction();
		}
	}

	public void SetActive(bool isProgessiveEnabled) {
		gameObject.SetActive (isProgessiveEnabled);
		if (CollectButton != null) {
			CollectButton.gameObject.SetActive (false);
		}
        if (ShowBestSelectButton != null)
        {
            ShowBestSelectButton.gameObject.SetActive(isProgessiveEnabled);
        }
	}
}
