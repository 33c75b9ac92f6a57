/*
 * Plays game audio by mapping each Sound value to a list of clip names and choosing one by index:
 * a random index when none is given, and a wrapped index when it is too large. TryLoad finds the
 * clip by searching the latest loaded asset bundle, then the machine's Resources folder, then the
 * shared Resources folder, trying each name with and without a "_uc" suffix. One-shot clips go
 * straight to SlotsAudioManager. Other clips get their own AudioSource, which is kept in SourceMap
 * so Stop(Sound) can destroy it early; otherwise a coroutine on UnityRunner destroys it once the
 * clip length has passed.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

public class SimpleSound 
{	
	public SimpleSound(string machineName)
	{
		MachineName = machineName;
	}
	
	/// <summary>
	/// Holds at most one live source per Sound. A second non-oneshot Play of the same Sound
	/// overwrites the entry, so Stop(Sound) then reaches only the newest source.
	/// </summary>
	private Dictionary<Sound, AudioSource> SourceMap = new Dictionary<Sound, AudioSource>();

    private string MachineName { get; set; }

	/// <summary>
	/// The order within each array matters when callers pass an explicit index. For example, index
	/// 2 for ReelStop selects "Reel_Stop3".
	/// </summary>
	private static Dictionary<Sound, string[]> SoundMap = new Dictionary<Sound, string[]>()
	{
		{Sound.ReelSpin, new string[]{"Video_Reel_Spin", "Video_Reel_Spin_1", "Video_Reel_Spin_2"}},
		{Sound.ReelStop, new string[]{"Reel_Stop1", "Reel_Stop2", "Reel_Stop3", "Reel_Stop4", "Reel_Stop5"}},
		{Sound.SymbolBonus, new string[]{"sfx_bonus"}},
		{Sound.SymbolHighPay, new string[]{"sting_bigwin"}},
		{Sound.SymbolLowPay, new string[]{"sting_highpay"}},
		{Sound.CreditsRollup, new string[]{"CreditsRollUp"}},
		{Sound.TransitionBonus, new string[]{"sting_transition_bonus"}},
        {Sound.Jackpot, new string[]{"jackpot_pre_sting", "Jackpot_rollup_endtail", "Jackpot_rollup_chime"}},
		{Sound.LevelUp, new string[]{"Sound_Level_Up"}},
        {Sound.HypeBurst, new string[]{"Hype_burst1", "Hype_burst2", "Hype_burst3", "Hype_burst4", "Hype_burst5", "Hype_multiburst"}},
		{Sound.HypeTease, new string[]{"Hype_Fast", "Hype_SloMo"}},
		{Sound.Features, new string[]{"ShiftingWilds"}},
		{Sound.Mission, new string[]{"symbol_collect_uc"}},
	};

	public void Play(Sound sound, bool oneshot = true, int index = -1)
	{	
	    if (!SoundMap.ContainsKey(sound))
		{
			Debug.LogError("SimpleSound.cs: No sound file defined for " + sound.ToString());
			return;
		}
		string[] list = SoundMap[sound];
		if (index == -1) // not set, choose random
		{
			// With int arguments Random.Range excludes the upper bound, so three names give index
			// 0, 1 or 2.
			index = (list.Length > 1) ? Random.Range(0, list.Length) : 0;
		}
		else if (index >= list.Length) // wrap around
		{
			// For example, ReelStop with index 7 and five names becomes 7 % 5 = 2.
			index %= list.Length;
		}
		
		AudioClip clip = TryLoad(list[index]);
		
		if (clip != null)
		{
			if (oneshot)
			{
				SlotsAudioManager.Instance.Play(clip, 1f, 0f, -1f);
			}
			else
			{
				AudioSource source = SlotsAudioManager.Instance.PlayNewSource(clip);
				if (source != null)
				{
					SourceMap[sound] = source;
					// The coroutine removes the map entry and destroys the source once the clip
					// ends, unless Stop(Sound) has already done so.
					UnityRunner.Instance.StartCoroutine(WaitForSoundToEnd(source, sound));
				}
			}
		}
		
    }
	
	public void Play(string filename, bool warnIfMissing = false, bool oneshot = true)
	{
		AudioClip clip = TryLoad(filename);
		if (clip != null)
		{
			if (oneshot)
				SlotsAudioManager.Instance.Play(clip, 1f, 0f, -1f);
			else
				SlotsAudioManager.Instance.Play(clip, 1, 0, clip.length);
		}
		else if (warnIfMissing)
		{
			Debug.LogError("Failed to find clip: " + filename);
		}
	}

	public void Stop()
	{
		SlotsAudioManager.Instance.Stop();
	}
	
	public void Stop(Sound sound)
	{
		if (SourceMap.ContainsKey(sound))
		{
			AudioSource source = SourceMap[sound];
			SourceMap.Remove(sound);
			
			if (source != null && source.gameObject != null)
			{
				Object.Destroy(source.gameObject);
			}
		}
	}
	
	private AudioClip TryLoad(string filename)
	{
		// MachineName is joined with no separator, so a MachineName of "Reels/" and "sfx_bonus"
		// give "Reels/Audio/sfx_bonus".
		string path = string.Format("{0}Audio/{1}", MachineName, filename);
		string extension = "_uc";
		AudioClip result = null;
		
		if (SlotLoader.LatestLoader != null)
		{
			// The bundle lookup uses the bare file name, not the machine-prefixed path.
			result = SlotLoader.LatestLoader.Bundle.LoadAsset(filename) as AudioClip;
			if(result == null)
				result = SlotLoader.LatestLoader.Bundle.LoadAsset(filename + extension) as AudioClip;
		}
		
		if (result == null)
		{
			result = Resources.Load<AudioClip>(path);
			if (result == null)
				result = Resources.Load<AudioClip>(path + extension);
		}
		
		// back off to common
		if (result == null)
		{
			string basePath = string.Format("Audio/{0}", filename);
			result = Resources.Load<AudioClip>(basePath);
			if (result == null)
			{
				result = Resources.Load<AudioClip>(basePath + extension);
				if (result == null)
					Debug.LogError("Failed to find AudioClip: " + path + " or " + basePath);
			}
		}
		
		return result;
	}

	private System.Collections.IEnumerator WaitForSoundToEnd(AudioSource source, Sound sound)
	{
		yield return new WaitForSeconds(source.clip.length);
		
		// The identity check keeps a newer source, stored by a later Play of the same Sound, in
		// the map.
		if (SourceMap.ContainsKey(sound) && SourceMap[sound] == source)
		{
			SourceMap.Remove(sound);
		}
		
		// Unity's overloaded null check treats an object already destroyed by Stop(Sound) as null,
		// so it is not destroyed twice.
		if (source != null && source.gameObject != null)
		{
			Object.Destroy(source.gameObject);
		}
	}
}
