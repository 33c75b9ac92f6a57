/*
 * A persistent singleton plays sound effects and loops while honoring the user's mute setting.
 * Instance finds or creates the component, and Awake keeps the first one across scene loads,
 * destroys duplicates, then lets Setup prepare a shared one-shot AudioSource and the list of
 * tracked sources. Plain plays go through the shared source. Offset, limited-length or looping
 * plays build a new GameObject with its own AudioSource, which the LoopEnd coroutine later ends
 * with an optional closing clip and destroys. GetSound resolves clips from the latest loaded
 * bundle first, then from Resources folders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlotsAudioManager : MonoBehaviour
{
    private static SlotsAudioManager instance;
    private AudioSource oneShotSource;

    private List<AudioSource> playingSources;

    public static SlotsAudioManager Instance
    {
        get
        {
            // Lazy lookup uses an existing scene component if there is one, otherwise creates a
            // new GameObject; AddComponent runs Awake, which registers it and calls Setup.
            if (instance == null)
            {
                instance = (SlotsAudioManager)FindObjectOfType(typeof(SlotsAudioManager));

                if (instance == null)
                {
                    instance = new GameObject("SlotsAudioManager").AddComponent<SlotsAudioManager>();
                }
            }
            return instance;
        }
    }

    void Awake ()
    {
         // if we don't have an [_instance] set yet
         if (instance == null) {
             // The first instance claims the singleton and survives scene loads.
             instance = this;

             DontDestroyOnLoad (gameObject);
         }
     
         // otherwise, if we do, kill this thing
         else if (instance != this) {
             // A duplicate destroys its own GameObject and returns before Setup, so only the
             // singleton holds sources.
             Destroy (gameObject);
             return;
         }

        Setup ();
    }
    
    void Setup()
    {
        playingSources = new List<AudioSource>();
        
		// An AudioSource already on the object is reused; playOnAwake is turned off only on a
		// newly added one.
		if(oneShotSource == null)
		{
            oneShotSource = gameObject.GetComponent<AudioSource>();
		}

		if (oneShotSource == null)
		{
			oneShotSource = gameObject.AddComponent<AudioSource>();
			oneShotSource.playOnAwake = false;
		}

		oneShotSource.tag = "SoundSource";
    }

    public float Play(AudioClip clip, float vol = 1, float offset = 0, float length = -1)
    {
        if(clip == null)
		{
            Debug.Log("SOUND NOT FOUND");
            return 0;
		}
		else
		{
	        if(!UserManager.Instance.User.MuteSound)
	        {
				// Default arguments mean a full play, handled by PlayOneShot on the shared source;
				// any offset or length needs a dedicated source so its time can be set and it can
				// be destroyed later.
				if(offset == 0 && length == -1)
				{
	            	oneShotSource.PlayOneShot(clip, vol);

					// The return value is the playing time in seconds so callers can wait on it; 0
					// means nothing played because the clip was null or sound is muted.
					return clip.length;
				}
				else
				{
					AudioSource src = BuildNewAudioSource();
					playingSources.Add(src);

					src.clip = clip;
					src.volume = vol;
					src.time = offset;
					src.Play();

					// Example: a 3s clip with offset 1 and length -1 gives LoopEnd 2s; with length
					// 1.5 it gets 1.5s, while the return value stays clip.length - offset = 2.
					this.StartCoroutine(LoopEnd(src, length == -1 ? clip.length - offset : length, vol));

					return clip.length - offset;
				}
	        }
		}

        return 0;
    }

    public AudioSource PlayNewSource(AudioClip clip)
    {
        if (clip == null)
        {
            Debug.Log("Invalid AudioClip");
            return null;
        }

        // Sources from here are not added to playingSources and the manager does not destroy them,
        // so the caller owns them.
        if (!UserManager.Instance.User.MuteSound)
        {
            AudioSource src = BuildNewAudioSource();
            src.clip = clip;
            src.Play();

            return src;
        }
        return null;
    }

    /// <summary>
    /// The difference between this and "PlayNewSource" is that this will destroy the objec after the clip is done playing. So you have
    /// no control over it. This is useful if you are generating a large number of sounds that don't care about the sources and do not
    /// want them to remain in the scene. Useful for loops to new sounds.
    /// </summary>
    public AudioSource PlayUnique(AudioClip clip)
    {
        AudioSource src = PlayNewSource(clip);

        if (src != null)
        {
            // LoopEnd destroys the source after clip.length seconds, since PlayNewSource leaves it
            // with no other cleanup.
            this.StartCoroutine(LoopEnd(src, clip.length));
        }

        return src;
    }

    public float Play(AudioSource src, float vol = 1, float offset = 0, float length = -1)
    {
    	if(src == null)
		{
            Debug.Log("SOUND NOT FOUND");
            return 0;
		}
        else if(!UserManager.Instance.User.MuteSound)
        {
            if (offset == 0 && length == -1)
            {
                src.Play();

                return src.clip.length;
            }
            else
            {
                // In this branch the caller's source is tracked, and LoopEnd will destroy the
                // GameObject it sits on.
                playingSources.Add(src);

                src.time = offset;
                src.Play();

                this.StartCoroutine(LoopEnd(src, length == -1 ? src.clip.length - offset : length, vol));

                return src.clip.length - offset;
            }
        }

        return 0;
    }

    public float PlayFromSet(List<AudioClip> soundFiles, float vol = 1, float offset = 0)
    {
        if (soundFiles.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count - 1 can be picked.
            AudioClip clip = soundFiles[Random.Range(0, soundFiles.Count)];
            return Instance.Play(clip);
        }

        return 0;
    }

    public float PlayFromSet(List<string> soundNames, float vol = 1, float offset = 0)
    {
        string name = soundNames[Random.Range(0, soundNames.Count)];
        AudioClip gotSound = Resources.Load("Audio/" + name) as AudioClip;

        return Instance.Play(gotSound);
    }

    public void Stop()
    {
        oneShotSource.Stop();
    }

    /// <summary>
    /// Primarily used for background music, because you don't have access to the audio source for PlaySound.
    /// This generally uses 5 seconds for the total length because it's a good minimum length for most looping
    /// background audio. You can bypass it if you don't need looping by just plugging in an AudioClip with 0
    /// offset to the proper Play function.
    /// </summary>
    public AudioSource Loop(string sound, string machineName, float vol = 1, float startOffset = 0, float totalLength = 5, AudioClip endingClip = null)
    {
        return Loop(GetSound(sound, machineName));
    }

    public AudioSource Loop(AudioClip clip, float vol = 1, float startOffset = 0, float totalLength = 5, AudioClip endingClip = null)
    {        
        // When muted no source is created and null is returned, so callers must handle null.
        if(!UserManager.Instance.User.MuteSound)
        {
            AudioSource src = BuildNewAudioSource();
            playingSources.Add(src);            

            src.clip = clip;
            src.loop = true;
            src.time = startOffset;
            src.Play();

            // Without an ending clip no LoopEnd starts, so the looping source plays until the
            // caller stops or destroys it.
            if(endingClip != null)
            {
                StartCoroutine(LoopEnd(src, totalLength, vol, endingClip));
            }

            return src;
        }

        return null;
    }

    public IEnumerator LoopEnd(AudioSource src, float totalLength, float vol = 1, AudioClip endingClip = null)
    {
        if(!UserManager.Instance.User.MuteSound)
        {
            // The ending clip starts 0.5s before the end and the source is destroyed at the end;
            // with totalLength 5 the ending starts at 4.5s and the source is destroyed at 5s.
            yield return new WaitForSeconds(totalLength - 0.5f);

            if (endingClip != null)
            {
                Play(endingClip, vol);
            }

            yield return new WaitForSeconds(0.5f);

            KillAudioSource(src);
        }

    }

    AudioSource BuildNewAudioSource()
    {
        GameObject newObj = new GameObject("LoopingAudioSource");
        var newSrc = newObj.AddComponent<AudioSource>().GetComponent<AudioSource>();

        return newSrc;
    }

    void KillAudioSource(AudioSource src)
    {
        if(src != null)
        {
            // The source is dropped from tracking if present, then stopped, and its whole
            // GameObject is destroyed.
            if (playingSources != null && playingSources.Contains(src))
            {
                playingSources.Remove(src);
            }

            src.Stop();
            Destroy(src.gameObject);
        }
    }

    public float PlaySound(string sound, string machineName, float vol = 1, float startOffset = 0)
    {
        AudioClip clip = GetSound(sound, machineName);
        if(clip == null)
        {
            return 0;
        }
        // A nonzero startOffset routes Play through the dedicated-source path instead of the
        // shared one-shot source.
        return Instance.Play(clip, vol, startOffset);
    }

    public AudioClip GetSound(string sound, string machineName)
    {
        // Lookup order is the named asset in the latest loader's bundle, then Resources at
        // machineName + "Audio/" + sound, then "Audio/" + sound; for machine "Foo" and sound
        // "spin" that is "FooAudio/spin", then "Audio/spin".
        if(SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle.Contains(sound))
        {
            return SlotLoader.LatestLoader.Bundle.LoadAsset(sound) as AudioClip;
        }

        AudioClip result = Resources.Load(machineName + "Audio/" + sound) as AudioClip;
        if(result == null)
        {
            result = Resources.Load("Audio/" + sound) as AudioClip;
        }        

        if (result == null)
        {
            return null;
        }

        return result;
    }
}
