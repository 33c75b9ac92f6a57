using System;
using System.Collections;
using System.IO;
using Engine;
using UnityEngine;

/// <summary>
/// Base of the legacy bonus screens: builds the bonus machine from ConfigName and the screen's
/// BonusStateMachine; the screens only show what the bonus states tell them and report the player's choices.
/// </summary>
public abstract class LegacyBonusView : BonusView, IBonusView
{
	public tk2dTextMesh TotalWinText;
	public float CompleteDelay = 2f;

	public event Action OnComplete;

	private bool m_hooked;

	protected override ScreenStateMachine CreateStateMachine()
	{
		if (GameLogic == null)
		{
			GameLogic = GetComponentInParent<GameLogic>();
		}
		return new BonusStateMachine
		{
			View = this,
			Machine = LoadMachine(),
			User = UserManager.Instance.User,
			UI = GameLogic,
		};
	}

	private BonusMachine LoadMachine()
	{
		TextAsset asset = string.IsNullOrEmpty(ConfigName) ? null : LoadConfigAsset(ConfigName);
		if (asset == null)
		{
			Debug.LogError("Bonus screen " + name + " has no config " + ConfigName);
			return null;
		}

		using (Stream stream = new MemoryStream(asset.bytes))
		{
			string type = MachineConfig.PeekType(stream);
			stream.Position = 0;
			MachineConfig config = MachineConfig.CreateBonusConfigBasedOnType(type, stream);
			return config != null ? config.CreateMachine(new CrossFeatureStateContainer()) as BonusMachine : null;
		}
	}

	public abstract void Reset();

	protected BonusMachine Machine
	{
		get
		{
			BonusStateMachine stateMachine = GetStateMachine() as BonusStateMachine;
			return stateMachine != null ? stateMachine.Machine : null;
		}
	}

	/// <summary>
	/// The bonus is over: after CompleteDelay the states take the game back to the main screen.
	/// </summary>
	protected void Complete()
	{
		UnityRunner.Instance.StartCoroutine(RaiseComplete());
	}

	private IEnumerator RaiseComplete()
	{
		yield return new WaitForSeconds(CompleteDelay);
		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	/// <summary>
	/// Hooks the screen's spin button once and shows it; a press hides it and spins while CanSpin.
	/// </summary>
	protected void ShowSpinButton(tk2dUIItem spinButton)
	{
		if (!m_hooked)
		{
			m_hooked = true;
			spinButton.OnClick += () =>
			{
				if (CanSpin())
				{
					spinButton.gameObject.SetActive(false);
					UnityRunner.Instance.StartCoroutine(Spin());
				}
			};
		}
		spinButton.gameObject.SetActive(true);
	}

	protected virtual bool CanSpin()
	{
		return false;
	}

	protected virtual IEnumerator Spin()
	{
		yield break;
	}

	protected void ShowTotal(double amount)
	{
		SetText(TotalWinText, Util.CreditFormat(amount, false, false, Util.DecimalFormat.NoDecimals));
	}

	protected static void SetText(tk2dTextMesh text, string value)
	{
		if (text != null)
		{
			text.text = value;
			text.Commit();
		}
	}
}
