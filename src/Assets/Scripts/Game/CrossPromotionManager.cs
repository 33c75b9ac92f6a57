/*
 * Init resets the list and starts a download coroutine, so GetCrossPromotion returns null until
 * that finishes or if it fails. Images are fetched per placement on request and handed back as a
 * one-sprite tk2d collection. Clicks are logged as a stats event before the store link opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

// Loads the cross promotions from the content server at start ({REMOTE_GAME_BASE}/Content/{version}/
// CrossPromotions.txt: {"Promotions":[{"Id","Url","Placements":{"<Placement>":"<image url>"}}]});
// the first one is the current promotion. Offline there is none.
public static class CrossPromotionManager
{
	private const string FILE_NAME = "CrossPromotions.txt";

	private static List<CrossPromotion> promotions = new List<CrossPromotion>();

	public static void Init()
	{
		promotions = new List<CrossPromotion>();
		UnityRunner.Instance.StartCoroutine(LoadPromotions());
	}

	public static CrossPromotion GetCrossPromotion()
	{
		// Returns null before loading ends, after a failed load or when the list is empty.
		return promotions.FirstOrDefault();
	}

	public static void GetCrossPromoImage(CrossPromotion promotion, CrossPromotion.Placement placement, Action<tk2dSpriteCollectionData> onLoaded)
	{
		string url;
		// A placement without an image never calls onLoaded.
		if (promotion.Placements.TryGetValue(placement, out url))
		{
			UnityRunner.Instance.StartCoroutine(LoadImage(url, onLoaded));
		}
	}

	public static void TriggerCrossPromo(CrossPromotion promotion, CrossPromotion.Placement placement)
	{
		StatsManager.Instance.LogEvent("CrossPromoClick", new Dictionary<string, object>
		{
			{ "promoID", promotion.Id },
			{ "source", placement.ToString() }
		});
		Application.OpenURL(promotion.Url);
	}

	private static IEnumerator LoadPromotions()
	{
		using (var www = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + FILE_NAME))
		{
			yield return www;

			Dictionary<string, object> config = Util.LoadDeserializedConfigObjectFromWeb(www, FILE_NAME);
			// A failed or malformed download leaves the empty list from Init.
			if (config == null || !config.ContainsKey("Promotions"))
			{
				yield break;
			}

			// A placement name that is not a Placement member makes Enum.Parse throw, which stops
			// the coroutine before the assignment, so the list stays empty.
			promotions = ((List<object>)config["Promotions"]).Cast<Dictionary<string, object>>().Select(p => new CrossPromotion
			{
				Id = (string)p["Id"],
				Url = (string)p["Url"],
				Placements = ((Dictionary<string, object>)p["Placements"]).ToDictionary(
					e => (CrossPromotion.Placement)Enum.Parse(typeof(CrossPromotion.Placement), e.Key),
					e => (string)e.Value)
			}).ToList();
		}
	}

	private static IEnumerator LoadImage(string url, Action<tk2dSpriteCollectionData> onLoaded)
	{
		using (var www = new WWW(url))
		{
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				// A failed image download also never calls onLoaded.
				yield break;
			}

			Texture2D image = www.texture;
			// Makes one sprite named "Image" covering the whole texture, anchored at its centre; a
			// 256×128 image gives anchor (128, 64).
			onLoaded(tk2dSpriteCollectionData.CreateFromTexture(image, tk2dSpriteCollectionSize.PixelsPerMeter(2.0f), new[] { "Image" },
				new[] { new Rect(0, 0, image.width, image.height) }, new[] { new Vector2(image.width / 2.0f, image.height / 2.0f) }));
		}
	}
}
