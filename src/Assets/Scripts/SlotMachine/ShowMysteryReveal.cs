/*
 * Animates the mystery-symbol reveal after a spin. For each reel whose layout center symbol
 * differs from the revealed result, it places a temporary mystery reel prefab over the real reel.
 * It spins that reel through the mystery symbol's substitutes and stops it on the revealed symbol.
 * It then writes that symbol into the real reel's center row and plays a win effect. Reels are
 * handled one after another with fixed waits between steps. Prefabs come from the latest loader's
 * asset bundle when one exists, else from Resources.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class ShowMysteryReveal : MachineViewOperation
{
	private Spin LastSpin { get; set; }

	public ShowMysteryReveal(SimpleMachineView view, Spin lastSpin) : base(view)
	{
		Skippable = false;
		SkipBlock = true;
		AutoComplete = true;
		LastSpin = lastSpin;
	}

	protected override IEnumerator Process()
	{
		if (LastSpin == null)
		{
			Complete();
			yield break;
		}
		SingleLineSlotConfig config = Config as SingleLineSlotConfig;
		List<int> finalPositions = LastSpin.Result.FinalPositions;
		List<Symbol> actualResults = LastSpin.Result.MysteryReveal.ActualResults;
		// Center row index; e.g. 3 visible symbols give 1.
		int symbolsInCenter = config.VisibleSymbolsPerReel / 2;
		yield return new WaitForSeconds(0.5f);
		for (int i = 0; i < config.ReelCount; i++)
		{
			// Offsets the final position by the center row and wraps around the strip; e.g.
			// position 9, offset 1 and 10 symbols give 0.
			int currentSymbolPosition = (finalPositions[i] + symbolsInCenter) % config.Layout[i].Count;
			Symbol symbol = config.Layout[i][currentSymbolPosition].Symbol;
			if (symbol == actualResults[i])
			{
				// Reels already showing the revealed symbol need no animation.
				continue;
			}
			GameObject original = ((!(SlotLoader.LatestLoader != null)) ? Resources.Load<GameObject>(config.Name + "_MysteryReel") : SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(config.Name + "_MysteryReel"));
			if (original == null)
			{
				continue;
			}
			GameObject effect = Util.InstantiateOnParent(original, View.Reels[i].transform);
			effect.transform.localPosition = Vector3.zero;
			// Skips reels whose effect did not attach or is inactive, so the real reel stays
			// visible.
			if (effect.transform.parent == null || !effect.activeInHierarchy)
			{
				continue;
			}
			PlayAudioOnEvent audio = effect.GetComponent<PlayAudioOnEvent>();
			if (audio != null)
			{
				audio.OnEvent("Spinning");
			}
			SimpleReelView tempReel = effect.GetComponentInChildren<SimpleReelView>();
			if (tempReel == null)
			{
				continue;
			}
			// Only the first mystery symbol config supplies the substitutes.
			MysterySymbolConfig mysterySymbol = config.MysterySymbolConfigs[0];
			List<WeightedSymbol> substituteSymbols = new List<WeightedSymbol>();
			foreach (string s in mysterySymbol.Substitutes)
			{
				Symbol substitute = config.Symbols.FirstOrDefault((Symbol sym) => sym.Name == s);
				if (substitute != null)
				{
					substituteSymbols.Add(new WeightedSymbol
					{
						Symbol = substitute
					});
				}
			}
			SimpleReelView reel = View.Reels[i];
			// Hides the real symbols while the temporary reel spins in their place.
			reel.SymbolHolder.gameObject.SetActive(false);
			tempReel.SymbolArtSet = reel.SymbolArtSet;
			tempReel.Init(substituteSymbols, 3, i, config);
			tempReel.SetPosition(Random.Range(0, substituteSymbols.Count - 1));
			tempReel.transform.localPosition = Vector3.zero;
			SimpleSound sound = new SimpleSound(config.Name);
			tempReel.Spin(2.5f);
			sound.Play("Mystery_Reveal");
			tempReel.ScaleSpeedSmooth(0.5f, 1.5f);
			yield return new WaitForSeconds(1.5f);
			// Stops one index before the revealed symbol and wraps when it is first; e.g. 4
			// substitutes and index 0 give 3.
			int stopIndex = mysterySymbol.Substitutes.IndexOf(actualResults[i].Name) - 1;
			if (stopIndex < 0)
			{
				stopIndex += mysterySymbol.Substitutes.Count;
			}
			tempReel.OnReelStopped += delegate
			{
				sound.Play("Mystery_Stop");
				tempReel.FollowCurve(View.ReelStopCurve, null);
			};
			tempReel.StopAt(stopIndex);
			// Waits for the stop curve to finish before the effect is removed.
			while (tempReel.IsSpinning)
			{
				yield return null;
			}
			if (audio != null)
			{
				audio.OnEvent("End");
			}
			yield return new WaitForSeconds(0.3f);
			Object.Destroy(effect);
			// Shows the real reel again before writing the revealed symbol into its center row.
			reel.SymbolHolder.gameObject.SetActive(true);
			reel.SetSymbolAtIndex(symbolsInCenter, actualResults[i]);
			GameObject animationPrefab = null;
			animationPrefab = ((!(SlotLoader.LatestLoader != null)) ? Resources.Load<GameObject>(config.Name + "_VFX_Win") : SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(config.Name + "_VFX_Win"));
			if (animationPrefab != null)
			{
				GameObject animation = Util.InstantiateOnParent(animationPrefab, View.Reels[i].transform);
				animation.transform.localPosition = Vector3.zero;
			}
		}
		yield return new WaitForSeconds(1f);
	}
}
