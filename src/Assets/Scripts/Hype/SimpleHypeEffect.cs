using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A tease played while the reels of a SimpleMachineView stop (built by HypeManager for the spin result):
/// Process stops every reel at its final position in the effect's own rhythm and ends when all have stopped.
/// VFX prefabs are named VFX_&lt;machine&gt;_&lt;hype type&gt;_&lt;action&gt;.
/// </summary>
public abstract class SimpleHypeEffect
{
	protected static System.Random Rand = new System.Random();

	public SimpleMachineView View { get; set; }
	public HypeType Type { get; set; }
	public SpinResult Result { get; set; }

	protected SlotConfig Config
	{
		get { return View.Machine.Config; }
	}

	private List<GameObject> ActiveVFX = new List<GameObject>();
	private HashSet<SimpleReelView> StoppedReels = new HashSet<SimpleReelView>();

	public IEnumerator Process()
	{
		foreach (SimpleReelView reel in View.Reels)
		{
			reel.OnReelStopped += OnReelStopped;
		}

		IEnumerator stops = StopReels();
		while (stops.MoveNext())
		{
			yield return stops.Current;
		}

		while (StoppedReels.Count < View.Reels.Count)
		{
			yield return null;
		}

		View.Root.Sound.Stop(Sound.ReelSpin);
		ClearVFX();
	}

	/// <summary>
	/// Stops every reel (StopReel) in the effect's rhythm.
	/// </summary>
	protected abstract IEnumerator StopReels();

	protected void StopReel(int reelIndex)
	{
		View.Reels[reelIndex].StopAt(Result.FinalPositions[reelIndex]);
	}

	protected float TimeBetweenStops
	{
		get { return Config.SpinTimeBetweenEachStop; }
	}

	protected GameObject GetVFX(string action)
	{
		return View.LoadAsset<GameObject>(string.Format("VFX_{0}_{1}_{2}", Config.Name, Type.ToString().ToLower(), action));
	}

	protected void AttachVFXToReel(GameObject prefab, int reelIndex)
	{
		if (prefab != null)
		{
			ActiveVFX.Add(Util.InstantiateOnParent(prefab, View.Reels[reelIndex].transform));
		}
	}

	protected void AttachMachineVFX(GameObject prefab)
	{
		if (prefab != null)
		{
			ActiveVFX.Add(Util.InstantiateOnParent(prefab, View.transform));
		}
	}

	private void OnReelStopped(SimpleReelView reel)
	{
		reel.OnReelStopped -= OnReelStopped;
		StoppedReels.Add(reel);
	}

	private void ClearVFX()
	{
		foreach (GameObject vfx in ActiveVFX)
		{
			UnityEngine.Object.Destroy(vfx);
		}

		ActiveVFX.Clear();
	}
}
