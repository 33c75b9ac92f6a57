using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

[ExecuteInEditMode]
public class BGManager : MonoBehaviour
{
	public Vector3 startingScale;
	
	#region Audio
	// Music
	public bool MusicTiedToSpin;
	public AudioSource BonusMusic;
	public AudioSource ProgressiveMusic;
	public AudioSource FreeSpinMusic;
	public AudioSource SlotMusic;
	public AudioSource[] AlternateSlotMusic;
	public bool RandomizeSlotMusic = true;
	public bool StopCurrentSoundsOnSpin;
	public AudioSource AmbientSound; 
	public bool RestartMusicOnSpin;
	
	private List<AudioSource> AllSlotMusic;
	private int RandomSlotMusicIndex;
	private int SlotMusicIndex;
	#endregion

	#region Prefab References
	// Transition Prefabs
	public GameObject FreeSpinTransition;
	public GameObject BonusTransition;
	public GameObject ProgressiveTransition;

	public List<GameObject> CustomTransitions;

	// Sprites for Backgrounds
	public string MainBGSprite;
	public string BonusBGSprite;
	public string ProgressiveBGSprite;
	public string FreeSpinBGSprite;
	public string DoubleOrNothingBGSprite;

	// Sound keys for transitions
	public string FreeSpinTransitionSound;
	public string BonusTransitionSound;
	public string ProgressiveTransitionSound;

	// Keys for transitions
	public string FreeSpinTransitionType;
	public string BonusTransitionType;
	public string ProgressiveTransitionType;

	// Keys for win animations
	public string WinBGAnimation;
	public string BigWinBGAnimation;
	public string ShiftingBGAnimation;
	#endregion
	
	#region Screen Sets
	// Sets of gameobjects to enable on the different screens
	public GameObject[] MainSlotElements;
	public GameObject[] FreeSpinSlotElements;
	public GameObject[] BonusElements;
	public GameObject[] ProgressiveElements;
	public GameObject[] DoubleOrNothingElements;
	#endregion
	
	#region Effects Variables
	// Sets of effect prefabs for the different game state transitions
	public GameObject[] StartFreeSpinEntranceTransitionPrefabs;
	public GameObject[] MidFreeSpinEntranceTransitionPrefabs;
	public GameObject[] EndFreeSpinEntranceTransitionPrefabs;
	
	public GameObject[] StartBonusEntranceTransitionPrefabs;
	public GameObject[] MidBonusEntranceTransitionPrefabs;
	public GameObject[] EndBonusEntranceTransitionPrefabs;
	
	public GameObject[] StartProgressiveEntranceTransitionPrefabs;
	public GameObject[] MidProgressiveEntranceTransitionPrefabs;
	public GameObject[] EndProgressiveEntranceTransitionPrefabs;

	public GameObject[] StartFreeSpinExitTransitionPrefabs;
	public GameObject[] MidFreeSpinExitTransitionPrefabs;
	public GameObject[] EndFreeSpinExitTransitionPrefabs;

	public GameObject[] StartBonusExitTransitionPrefabs;
	public GameObject[] MidBonusExitTransitionPrefabs;
	public GameObject[] EndBonusExitTransitionPrefabs;

	public GameObject[] StartProgressiveExitTransitionPrefabs;
	public GameObject[] MidProgressiveExitTransitionPrefabs;
	public GameObject[] EndProgressiveExitTransitionPrefabs;
	#endregion
	
	#region Win effects
	// Sets of win effect prefabs for the different win types
	public GameObject[] StandardWinPrefabs;
	public GameObject[] BigWinPrefabs;
	public GameObject[] EpicWinPrefabs;
	public GameObject[] MegaWinPrefabs;
	public GameObject[] FiveOfAKindWinPrefabs;
	public GameObject[] BonusWinPrefabs;
	#endregion

	#region Other animation/transition effects
	// Sets of effect prefabs for various other animation/transition effects
	public GameObject[] AnimationCancelPrefabs;
	public GameObject[] AnticipationStartPrefabs;
	public GameObject[] AnticipationFailPrefabs;
	public GameObject[] AnticipationSuccessPrefabs;
	public GameObject[] LevelUpPrefabs;
	public GameObject[] AchievementCompletePrefabs;
	#endregion

	// The last ratio the screen used
	private float curRatio = -1.0f;
	
	void Start ()
	{
		Rescale();
		
		if (BonusMusic != null)
		{
			BonusMusic.gameObject.SetActive(false);
		}
		if (ProgressiveMusic != null)
		{
			ProgressiveMusic.gameObject.SetActive(false);
		}
		AllSlotMusic = new List<AudioSource>();
		AllSlotMusic.Add(SlotMusic);
		SlotMusic.gameObject.SetActive(!MusicTiedToSpin);
		if (AlternateSlotMusic != null && AlternateSlotMusic.Length>0 && MusicTiedToSpin)
		{
			foreach (AudioSource src in AlternateSlotMusic)
			{
				AllSlotMusic.Add(src);
				src.gameObject.SetActive(false);
			}
		}
		SlotMusicIndex = 0;
		RandomSlotMusicIndex = UnityEngine.Random.Range(0, AllSlotMusic.Count);
		
		if (AmbientSound != null)
		{
			AmbientSound.gameObject.SetActive(true);
		}
		
		UpdateSounds();
	}
	
	#region Sound Functions
	/// <summary>
	/// Updates the sounds.
	/// </summary>
	private void UpdateSounds()
	{
		if(UserManager.Instance.User.MuteMusic)
			MusicVolume = 0.0f;
		else
			MusicVolume = 1.0f;
	}
	#endregion

	void Update ()
	{
		Rescale();
	}

	// Scales the background to the current screen ratio
	private void Rescale ()
	{
		// Only update rendering scale for this layer when the ratio changes
		float ratio = (float)Screen.width / (float)Screen.height;

		if (ratio != curRatio) 
		{
			curRatio = ratio;
			
			float origRatio = (800.0f / 600.0f);  // 4:3
			Vector3 scale = new Vector3( startingScale.x * ratio / origRatio, startingScale.y * ratio / origRatio, startingScale.z );
			GetComponent<tk2dSprite>().scale = scale;
		}
	}
	
	#region Entrance Functions
	/// <summary>
	/// Shows the entrance transition for free spins.
	/// </summary>
	public void ShowFreeSpinTransition(TransitionDialog dialog)
	{
		// If the custom transition screens exist, shows a custom screen
		if(dialog != null && dialog is TradeDialog)
		{
			foreach(var transition in CustomTransitions)
			{
				if(transition.name.Contains((dialog as TradeDialog).TradeSource))
				{
					transition.SetActive(true);
					break;
				}
			}
		}
		// Show the transition screen
		else if (FreeSpinTransition != null)
		{
			FreeSpinTransition.SetActive(true);
			
			if (FreeSpinTransition.GetComponent<TempleGatesFreespinTransition>() != null)
			{
				FreeSpinTransition.GetComponent<TempleGatesFreespinTransition>().Init(dialog as PickRewardTransitionDialog);
			}
		}
	}
	
	/// <summary>
	/// Shows the entrance transition for Bonus games.
	/// </summary>
	public void ShowBonusTransition(TransitionDialog dialog)
	{
		// Show the transition screen
		if (BonusTransition != null)
		{
			BonusTransition.SetActive(true);
		}
	}
	
	/// <summary>
	/// Shows the entrance transition for progressive games.
	/// </summary>
	public void ShowProgressiveTransition(TransitionDialog dialog)
	{
		// Show the transition screen
		if (ProgressiveTransition != null)
		{
			ProgressiveTransition.SetActive(true);
		}
	}
	
	/// <summary>
	/// Hides the transition screens.
	/// </summary>
	public void HideTransition()
	{
		if (FreeSpinTransition != null)
		{
			FreeSpinTransition.SetActive(false);
		}
		if (BonusTransition != null)
		{
			BonusTransition.SetActive(false);
		}
		if (ProgressiveTransition != null)
		{
			ProgressiveTransition.SetActive(false);
		}
		foreach(var transition in CustomTransitions)
		{
			transition.SetActive(false);
		}
	}
	#endregion
	
	#region Effects Functions
	/// <summary>
	/// Triggers the effects for a specified trigger point.
	/// </summary>
	public void TriggerEffects(TriggerPoint trigger)
	{
		GameObject[] effects;
		string triggerName = "Unknown";
		switch (trigger)
		{
		case TriggerPoint.StartFreeSpinEntrance:
			effects = StartFreeSpinEntranceTransitionPrefabs;
			triggerName = "StartFreeSpinEntrance";
			break;
			
		case TriggerPoint.MidFreeSpinEntrance:
			effects = MidFreeSpinEntranceTransitionPrefabs;
			triggerName = "MidFreeSpinEntrance";
			break;
			
		case TriggerPoint.EndFreeSpinEntrance:
			effects = EndFreeSpinEntranceTransitionPrefabs;
			triggerName = "EndFreeSpinEntrance";
			break;
			
		case TriggerPoint.StartBonusEntrance:
			effects = StartBonusEntranceTransitionPrefabs;
			triggerName = "StartBonusEntrance";
			break;
			
		case TriggerPoint.MidBonusEntrance:
			effects = MidBonusEntranceTransitionPrefabs;
			triggerName = "MidBonusEntrance";
			break;
			
		case TriggerPoint.EndBonusEntrance:
			effects = EndBonusEntranceTransitionPrefabs;
			triggerName = "EndBonusEntrance";
			break;
			
		case TriggerPoint.StartProgressiveEntrance:
			effects = StartProgressiveEntranceTransitionPrefabs;
			triggerName = "StartProgressiveEntrance";
			break;
			
		case TriggerPoint.MidProgressiveEntrance:
			effects = MidProgressiveEntranceTransitionPrefabs;
			triggerName = "MidProgressiveEntrance";
			break;
			
		case TriggerPoint.EndProgressiveEntrance:
			effects = EndProgressiveEntranceTransitionPrefabs;
			triggerName = "EndProgressiveEntrance";
			break;

		case TriggerPoint.StartFreeSpinExit:
			effects = StartFreeSpinExitTransitionPrefabs;
			triggerName = "StartFreeSpinExit";
			break;
			
		case TriggerPoint.MidFreeSpinExit:
			effects = MidFreeSpinExitTransitionPrefabs;
			triggerName = "MidFreeSpinExit";
			break;
			
		case TriggerPoint.EndFreeSpinExit:
			effects = EndFreeSpinExitTransitionPrefabs;
			triggerName = "EndFreeSpinExit";
			break;
			
		case TriggerPoint.StartBonusExit:
			effects = StartBonusExitTransitionPrefabs;
			triggerName = "StartBonusExit";
			break;
			
		case TriggerPoint.MidBonusExit:
			effects = MidBonusExitTransitionPrefabs;
			triggerName = "MidBonusExit";
			break;
			
		case TriggerPoint.EndBonusExit:
			effects = EndBonusExitTransitionPrefabs;
			triggerName = "EndBonusExit";
			break;
			
		case TriggerPoint.StartProgressiveExit:
			effects = StartProgressiveExitTransitionPrefabs;
			triggerName = "StartProgressiveExit";
			break;
			
		case TriggerPoint.MidProgressiveExit:
			effects = MidProgressiveExitTransitionPrefabs;
			triggerName = "MidProgressiveExit";
			break;
			
		case TriggerPoint.EndProgressiveExit:
			effects = EndProgressiveExitTransitionPrefabs;
			triggerName = "EndProgressiveExit";
			break;

		case TriggerPoint.StandardWin:
			effects = StandardWinPrefabs;
			triggerName = "StandardWin";
			break;
			
		case TriggerPoint.BigWin:
			effects = BigWinPrefabs;
			triggerName = "BigWin";
			break;
			
		case TriggerPoint.EpicWin:
			effects = EpicWinPrefabs;
			triggerName = "EpicWin";
			break;
			
		case TriggerPoint.MegaWin:
			effects = MegaWinPrefabs;
			triggerName = "MegaWin";
			break;
			
		case TriggerPoint.FiveOfAKindWin:
			effects = FiveOfAKindWinPrefabs;
			triggerName = "FiveOfAKindWin";
			break;

		case TriggerPoint.AnticipationStart:
			effects = AnticipationStartPrefabs;
			triggerName = "AnticipationStart";
			break;

		case TriggerPoint.AnticipationFail:
			effects = AnticipationFailPrefabs;
			triggerName = "AnticipationFail";
			break;

		case TriggerPoint.AnticipationSuccess:
			effects = AnticipationSuccessPrefabs;
			triggerName = "AnticipationSuccess";
			break;
			
		case TriggerPoint.LevelUp:
			effects = LevelUpPrefabs;
			triggerName = "LevelUp";
			break;
			
		case TriggerPoint.AchievementComplete:
			effects = AchievementCompletePrefabs;
			triggerName = "AchievementComplete";
			break;
			
		case TriggerPoint.BonusWin:
			effects = BonusWinPrefabs;
			triggerName = "BonusWin";
			break;

		default:
			effects = null;
			break;
		}

		if (effects != null)
		{
			foreach (GameObject effect in effects)
			{
				// Skip null entries in the effect lists and log which effect they belong to
				if (effect != null)
				{
					GameObject.Instantiate(effect);

				}
				else
				{
					Debug.Log("TriggerEffects - null prefab in array: " + triggerName);
				}
			}
		}
	}
	#endregion
	
	#region Screen Setting Functions
	/// <summary>
	/// Called when the game changes its screen to switch game objects to appropriate elements
	/// </summary>
	public void ScreenSwitch(ScreenType type)
	{
		if (type != ScreenType.Bonus)
		{
			foreach (GameObject go in BonusElements)
			{
				go.SetActive(false);
			}
		}
		if (type != ScreenType.Progressive)
		{
			foreach (GameObject go in ProgressiveElements)
			{
				go.SetActive(false);
			}
		}
		if (type != ScreenType.FreeSpinSlot)
		{
			foreach (GameObject go in FreeSpinSlotElements)
			{
				go.SetActive(false);
			}
		}
		if (type != ScreenType.MainSlot)
		{
			foreach (GameObject go in MainSlotElements)
			{
				go.SetActive(false);
			}
		}
		if (type != ScreenType.DoubleOrNothing)
		{
			foreach (GameObject go in DoubleOrNothingElements)
			{
				go.SetActive(false);
			}
		}
		
		if (type == ScreenType.Bonus)
		{
			foreach (GameObject go in BonusElements)
			{
				go.SetActive(true);
			}
		}
		if (type == ScreenType.Progressive)
		{
			foreach (GameObject go in ProgressiveElements)
			{
				go.SetActive(true);
			}
		}
		if (type == ScreenType.FreeSpinSlot)
		{
			foreach (GameObject go in FreeSpinSlotElements)
			{
				go.SetActive(true);
			}
		}
		if (type == ScreenType.MainSlot)
		{
			foreach (GameObject go in MainSlotElements)
			{
				go.SetActive(true);
			}
		}
		if (type == ScreenType.DoubleOrNothing)
		{
			foreach (GameObject go in DoubleOrNothingElements)
			{
				go.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Called when the game goes into free spins
	/// </summary>
	public void FreeSpin()
	{
		HOTween.Kill(this);
		
		UpdateSounds();
		
		ScreenSwitch(ScreenType.FreeSpinSlot);
		if (!String.IsNullOrEmpty(FreeSpinBGSprite))
		{
			GetComponent<tk2dSprite>().SetSprite(FreeSpinBGSprite);
		}
	}
	
	/// <summary>
	/// Called when the game goes to the normal slot screen
	/// </summary>
	public void Normal()
	{
		HOTween.Kill(this);
		
		UpdateSounds();
		
		ScreenSwitch(ScreenType.MainSlot);
		if (!String.IsNullOrEmpty(MainBGSprite))
		{
			GetComponent<tk2dSprite>().SetSprite(MainBGSprite);
		}
		
		if (MusicTiedToSpin)
		{
			foreach (AudioSource src in AllSlotMusic)
			{
				src.Pause();
			}
		}
		else
		{
			foreach (AudioSource src in AllSlotMusic)
			{
				src.Pause();
			}
			int index = GetSlotMusicIndex();
			AllSlotMusic[index].Play();
			AllSlotMusic[index].volume = MusicVolume;
			if (AmbientSound != null)
			{
				AmbientSound.Play();
			}
		}
	}
	
	/// <summary>
	/// Called when the game enters a bonus game
	/// </summary>
	public void Bonus()
	{
		HOTween.Kill(this);
		
		UpdateSounds();
		
		ScreenSwitch(ScreenType.Bonus);
		if (!String.IsNullOrEmpty(BonusBGSprite))
		{
			GetComponent<tk2dSprite>().SetSprite(BonusBGSprite);
		}
	}
	
	/// <summary>
	/// Called when the game goes into a progressive game
	/// </summary>
	public void Progressive()
	{
		HOTween.Kill(this);
		
		UpdateSounds();
		
		ScreenSwitch(ScreenType.Progressive);
		if (!String.IsNullOrEmpty(ProgressiveBGSprite))
		{
			GetComponent<tk2dSprite>().SetSprite(ProgressiveBGSprite);
		}
	}
	
	public void DoubleOrNothing()
	{
		HOTween.Kill(this);

		UpdateSounds();

		ScreenSwitch (ScreenType.DoubleOrNothing);
		if (!String.IsNullOrEmpty(DoubleOrNothingBGSprite))
		{
			GetComponent<tk2dSprite>().SetSprite(DoubleOrNothingBGSprite);
		}
	}
	#endregion
	
	
	#region Music
	/// <summary>
	/// Starts the background music at the beginning of each spin
	/// </summary>
	public void SpinStart()
	{
		if (MusicTiedToSpin)
		{
			HOTween.Kill(this);
			
			UpdateSounds();
			
			if (StopCurrentSoundsOnSpin)
			{
				SlotsAudioManager.Instance.Stop();
			}
			int index = GetSlotMusicIndex();
			if (!AllSlotMusic[index].isPlaying)
			{
				SlotMusicIndex++;
				if (RandomizeSlotMusic)
				{
					RandomSlotMusicIndex = UnityEngine.Random.Range(0, AllSlotMusic.Count);
				}
				
				int index2 = GetSlotMusicIndex();
				if (AllSlotMusic[index2].gameObject.activeInHierarchy)
				{
					AllSlotMusic[index2].Play();
					AllSlotMusic[index2].volume = MusicVolume;
				}
			}
		}
	}
	
	/// <summary>
	/// Stops background music at the end of the spin
	/// </summary>
	public void SpinEnd()
	{
		if (MusicTiedToSpin)
		{
			int index = GetSlotMusicIndex();
			if (AllSlotMusic[index].gameObject.activeInHierarchy && AllSlotMusic[index].isPlaying)
			{
				FadeBGAudio(2.0f, 0.0f, delegate() {
					if (RestartMusicOnSpin)
					{
						AllSlotMusic[index].Stop();
					}
					else
					{
						AllSlotMusic[index].Pause();
					}
				});
			}
		}
	}
	
	public void SpinEndInstant()
	{
		if (MusicTiedToSpin)
		{
			int index = GetSlotMusicIndex();
			if (AllSlotMusic[index].gameObject.activeInHierarchy && AllSlotMusic[index].isPlaying)
			{
				if (RestartMusicOnSpin)
				{
					AllSlotMusic[index].Stop();
				}
				else
				{
					AllSlotMusic[index].Pause();
				}
			}
		}
	}
	
	/// <summary>
	/// The music volume. Get is based on main slot music
	/// </summary>
	public float MusicVolume
	{
		get
		{
			return musicVol;
		}
		set
		{
			musicVol = value;
			if (BonusMusic != null)
				BonusMusic.volume = value;
			if (FreeSpinMusic != null)
				FreeSpinMusic.volume = value;
			int index = GetSlotMusicIndex();
			AllSlotMusic[index].volume = value;
			if (AmbientSound != null)
			{
				if (value == 1.0f)
				{
					AmbientSound.Play();
				}
				else
				{
					AmbientSound.Pause();
				}
			}
		}
	}
	
	/// <summary>
	/// Gets the index of the slot music that should be playing.
	/// </summary>
	public int GetSlotMusicIndex()
	{
		int index = SlotMusicIndex;
		if (RandomizeSlotMusic)
		{
			index = RandomSlotMusicIndex; 
		}
		if (index >= AllSlotMusic.Count)
		{
			index = index % AllSlotMusic.Count;
		}
		return index;
	}
	
	/// <summary>
	/// Fades the BG Music to a specified fraction over a specified number of seconds.
	/// </summary>
	/// <param name='time'>
	/// Time in seconds to fade over.
	/// </param>
	/// <param name='target'>
	/// Target volume in [0.0, 1.0]
	/// </param>
	/// <param name='callback'>
	/// Callback to call when complete.
	/// </param>
	public void FadeBGAudio( float time, float target, Action callback )
	{
		if(!UserManager.Instance.User.MuteMusic)
		{
			HOTween.Kill(this);
			HOTween.To( this, time, new TweenParms().Prop( "MusicVolume", target ).OnComplete(delegate() {
				if( callback != null )
					callback();
			}) );
		}
	}

	/// <summary>
	/// Fades the BG music to zero over a specified number of seconds.
	/// </summary>
	public void FadeBGAudioToZero( float time )
	{
		FadeBGAudio(time, 0f, null);
	}

	/// <summary>
	/// Fades the BG music to one over a specified number of seconds.
	/// </summary>
	public void FadeBGAudioToOne( float time )
	{
		FadeBGAudio(time, 1f, null);
	}

	/// <summary>
	/// Reduces the volume of background music to 0.3 for a specified number of seconds.
	/// Restores the volume back to 1 after the time passes.
	/// </summary>
	public void DuckBGAudio( float time )
	{
		if(time > 3.0f)
		{
			if(!UserManager.Instance.User.MuteMusic)
			{
				if(duckTween != null)
				{
					HOTween.Kill(duckTween);
					duckTween = null;
				}
				
				MusicVolume = 0.3f;
				
				StopCoroutine("UnduckBGAudio");
				StartCoroutine("UnduckBGAudio", time);
			}
		}
	}
	
	/// <summary>
	/// Unduck's the BG audio after a specified amount of time.
	/// </summary>
	public IEnumerator UnduckBGAudio( float time )
	{
		yield return new WaitForSeconds(time);
		
		duckTween = HOTween.To( this, 1.0f, "MusicVolume", 1.0f );
	}


	// Stored music volume, controlled by HOTween to avoid issues with sudden jumps in volume
	private float musicVol = 0.0f;
	private Tweener duckTween = null;
	#endregion


	#region Cleanup
	/// <summary>
	/// On destroy, clear references to make harder to leak memory.
	/// </summary>
	void OnDestroy()
	{
		BonusMusic = null;
		ProgressiveMusic = null;
		FreeSpinMusic = null;
		SlotMusic = null;
		AlternateSlotMusic = null;
		AllSlotMusic = null;
		AmbientSound = null;
		
		FreeSpinTransition = null;
		BonusTransition = null;
		ProgressiveTransition = null;
		
		CustomTransitions = null;
		
		MainBGSprite = null;
		BonusBGSprite = null;
		ProgressiveBGSprite = null;
		FreeSpinBGSprite = null;
		DoubleOrNothingBGSprite = null;
		
		FreeSpinTransitionSound = null;
		BonusTransitionSound = null;
		ProgressiveTransitionSound = null;
		
		FreeSpinTransitionType = null;
		BonusTransitionType = null;
		ProgressiveTransitionType = null;
		
		WinBGAnimation = null;
		BigWinBGAnimation = null;
		ShiftingBGAnimation = null;
		
		MainSlotElements = null;
		FreeSpinSlotElements = null;
		BonusElements = null;
		ProgressiveElements = null;
		DoubleOrNothingElements = null;

		StartFreeSpinEntranceTransitionPrefabs = null;
		MidFreeSpinEntranceTransitionPrefabs = null;
		EndFreeSpinEntranceTransitionPrefabs = null;
		
		StartBonusEntranceTransitionPrefabs = null;
		MidBonusEntranceTransitionPrefabs = null;
		EndBonusEntranceTransitionPrefabs = null;
		
		StartProgressiveEntranceTransitionPrefabs = null;
		MidProgressiveEntranceTransitionPrefabs = null;
		EndProgressiveEntranceTransitionPrefabs = null;

		StartFreeSpinExitTransitionPrefabs = null;
		MidFreeSpinExitTransitionPrefabs = null;
		EndFreeSpinExitTransitionPrefabs = null;
		
		StartBonusExitTransitionPrefabs = null;
		MidBonusExitTransitionPrefabs = null;
		EndBonusExitTransitionPrefabs = null;
		
		StartProgressiveExitTransitionPrefabs = null;
		MidProgressiveExitTransitionPrefabs = null;
		EndProgressiveExitTransitionPrefabs = null;
		
		StandardWinPrefabs = null;
		BigWinPrefabs = null;
		EpicWinPrefabs = null;
		MegaWinPrefabs = null;
		FiveOfAKindWinPrefabs = null;
		BonusWinPrefabs = null;

		AnimationCancelPrefabs = null;
		AnticipationStartPrefabs = null;
		AnticipationFailPrefabs = null;
		AnticipationSuccessPrefabs = null;
		LevelUpPrefabs = null;
		AchievementCompletePrefabs = null;
	}
	#endregion
}
