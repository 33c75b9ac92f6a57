/*
 * Builds a horizontally scrolling lobby banner carousel and keeps it cycling. Populate turns each
 * config item into a card loaded from Resources. It drops items that fail their experiment or type
 * checks, downloads each card image, and hands the accepted cards to the StartCarousel coroutine.
 * That coroutine shuffles the cards, pins any initial banners to the front, lays them out and then
 * advances one page per DisplayDuration for as long as it runs. Each advance tweens the content
 * container and enables colliders only on the card it moves to. LoopCarousel then rotates the list
 * so the cycle wraps. The static s_lastMachineInCarousel carries the last machine banner and its
 * texture to later instances, where Start shows it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Engine;
using Holoville.HOTween;
using UnityEngine;

public class LobbyCarousel : MonoBehaviour
{
	[Serializable]
	public class CarouselPrefabMap
	{
		public CarouselType CarouselType;
		public GameObject Prefab;
	}

	[Serializable]
	public class LobbyCarouselBannerDataObj
	{
		public string Name;
		public string Image;
		public string Prefab;
		public string FriendlyName;
		public Texture2D ImageData;
	}

	public tk2dUIScrollableArea ScrollArea;
	public GameObject InitialBanner;
	/// <summary>
	/// Static, so it is shared by every instance of this component. Populate replaces it for each
	/// accepted Machine item, and ImageData is filled only after that item's image downloads.
	/// </summary>
	private static LobbyCarouselBannerDataObj s_lastMachineInCarousel;

	/// <summary>
	/// Distance between card origins along local x. Layout, ContentLength and LoopCarousel step by
	/// Spacing, but TryAdvancePage steps by ScrollArea.PageSize, so paging lines up only when the
	/// two values are equal.
	/// </summary>
	public float Spacing = 18;
	private GameObject m_initialMachineBanner;

	public Action<CrossPromotion> OnCrossPromoClick { get; set; }

	/// <summary>
	/// Used both as the first wait in StartCarousel and as the tick of UpdateCarousel.
	/// </summary>
	private static TimeSpan DisplayDuration = TimeSpan.FromSeconds(12);

	private bool IsScrolling { get; set; }

	private List<GameObject> Cards { get; set; }

	private CarouselCrossPromoLogic CrossPromoCard { get; set; }

	/// <summary>
	/// Set only by TryAdvancePage. UpdateCarousel compares it with DisplayDuration to decide
	/// whether a tick should advance.
	/// </summary>
	private DateTime LastAdvanced { get; set; }

	private IEnumerator CarouselCoroutine { get; set; }

	private void Start()
	{
		// Start does nothing unless an earlier Populate saved a machine banner whose image
		// download succeeded.
		if (s_lastMachineInCarousel == null || s_lastMachineInCarousel.ImageData == null || ScrollArea == null || ScrollArea.contentContainer == null)
		{
			return;
		}

		// The machine banner sits at x 0, and InitialBanner is moved one Spacing to its right so
		// it follows.
		var offsetSpacing = Spacing;

		var prefab = Resources.Load<GameObject>($"CarouselPrefabs/{s_lastMachineInCarousel.Prefab}");
		if (prefab == null)
		{
			return;
		}

		var instance = Util.InstantiateOnParent(prefab, ScrollArea.contentContainer.transform);

		if (instance == null)
		{
			return;
		}

		instance.transform.localPosition = new Vector3(0, 0);

		var button = instance.GetComponent<tk2dUIItem>();
		if (button != null)
		{
			AddStats(s_lastMachineInCarousel.Prefab, button);
		}

		var logic = instance.GetComponent<MachineCarouselLogic>();
		if (logic == null)
		{
			return;
		}
		logic.machineName = s_lastMachineInCarousel.Name;
		logic.friendlyName = s_lastMachineInCarousel.FriendlyName;

		var instanceSprite = instance.GetComponentInChildren<tk2dSprite>();
		if (instanceSprite == null || s_lastMachineInCarousel.ImageData == null)
		{
			return;
		}

		// Makes a single sprite named "Image" that covers the whole texture, with its anchor at
		// the centre. For example, a 512x256 texture gives the rect (0,0,512,256) and the anchor
		// (256,128).
		tk2dSpriteCollectionData promoSpriteData = tk2dSpriteCollectionData.CreateFromTexture(
			s_lastMachineInCarousel.ImageData, 
			tk2dSpriteCollectionSize.PixelsPerMeter(32),
			new string[] { "Image" },
			new[] { new Rect(0, 0, s_lastMachineInCarousel.ImageData.width, s_lastMachineInCarousel.ImageData.height) },
			new[] { new Vector2(s_lastMachineInCarousel.ImageData.width / 2f, s_lastMachineInCarousel.ImageData.height / 2f) });

		instanceSprite.SetSprite(promoSpriteData, "Image");

		// StartCarousel reads this to put the banner first and to drop the duplicate machine card.
		m_initialMachineBanner = instance;

		if(InitialBanner != null)
		{
			InitialBanner.transform.localPosition = new Vector3(offsetSpacing, 0, 0);
			// A card's collider stays off until TryAdvancePage scrolls to that card.
			InitialBanner.GetComponent<BoxCollider>().enabled = false;
		}
	}

	/// <summary>
	/// Destroys the previous cards, then builds one card per accepted item, placing them Spacing
	/// apart starting at x = Spacing. The coroutine yields on each image download, so cards are
	/// added one at a time. StartCarousel lays them out again from x 0.
	/// </summary>
	public IEnumerator Populate(List<LobbyCarouselItem> carouselItems)
	{
		if (carouselItems == null)
		{
			yield break;
		}

		if (Cards != null)
		{
			foreach (var card in Cards)
			{
				Destroy(card);
			}
		}

		if (ScrollArea == null)
		{
			yield break;
		}

		Cards = new List<GameObject>();

		var positionOffset = Spacing;

		foreach (var item in carouselItems)
		{
			if (item == null)
			{
				continue;
			}

			GameObject prefab = null;
			prefab = Resources.Load<GameObject>($"CarouselPrefabs/{item.CarouselPrefab}");
			if (prefab == null)
			{
				Debug.LogWarning("Unable to find carousel prefab " + item.CarouselPrefab);
				continue;
			}

			// A Variant of -1 accepts any nonzero experiment variant, while any other value needs
			// an exact match. For example, Variant 2 with a user in variant 1 skips the item.
			if (!string.IsNullOrEmpty(item.Experiment))
			{
				var variant = UserManager.Instance.GetExperiment(item.Experiment);

				if (item.Variant == -1)
				{
					if (variant == 0)
					{
						continue;
					}
				}
				else
				{
					if (item.Variant != variant)
					{
						continue;
					}
				}
			}

			var saveMachineImg = false;

			// The card is created before the type checks, so every rejecting branch below must
			// Destroy it before continue.
			var instance = Instantiate(prefab);
			instance.transform.parent = ScrollArea.contentContainer.transform;
			instance.transform.localPosition = new Vector3(positionOffset, 0, 0);
			instance.transform.localScale = new Vector3(1, 1);

			// An Xpromo card needs the XPromoCarousel experiment to be nonzero and a cross
			// promotion with a CarouselTall placement. Its image comes later through the SetSprite
			// callback instead of the download below.
			if (item.CarouselType == CarouselType.Xpromo)
			{
				if (UserManager.Instance.GetExperiment("XPromoCarousel") == 0)
				{
					Destroy(instance);
					continue;
				}

				// XPromo Card
				var crossPromotion = CrossPromotionManager.GetCrossPromotion();
				if (crossPromotion == null || !crossPromotion.Placements.ContainsKey(CrossPromotion.Placement.CarouselTall))
				{
					Destroy(instance);
					continue;
				}

				CrossPromoCard = instance.GetComponent<CarouselCrossPromoLogic>();
				if (CrossPromoCard != null)
				{
					AddStats(item.CarouselPrefab, CrossPromoCard.GetComponent<tk2dUIItem>());

					CrossPromoCard.CrossPromotion = crossPromotion;
					CrossPromotionManager.GetCrossPromoImage(crossPromotion, CrossPromotion.Placement.CarouselTall, CrossPromoCard.SetSprite);
				}
			}
			else if (item.CarouselType == CarouselType.Sale)
			{
				if (SaleManager.Instance.ActiveSale == null)
				{
					Destroy(instance);
					continue;
				}

				// active sale, config specifies a carousel prefab
				var saleLogic = instance.GetComponent<SaleLobbyLogic>();
				if (saleLogic != null && saleLogic.SaleButton != null)
				{
					AddStats(item.CarouselPrefab, saleLogic.SaleButton);
				}
			}
			else if (item.CarouselType == CarouselType.Challenge)
			{
				if (ChallengeManager.Instance.ActiveChallenge == null)
				{
					Destroy(instance);
					continue;
				}

				var button = instance.GetComponent<tk2dUIItem>();
				if (button != null)
				{
					AddStats(item.CarouselPrefab, button);
				}
			}
			else if (item.CarouselType == CarouselType.Machine)
			{
				// A Machine card needs an image URL and a lobby card whose MachineName equals
				// ItemName.
				if (string.IsNullOrEmpty(item.CarouselImage))
				{
					Destroy(instance);
					continue;
				}

				// Make sure the machine card exists in the lobby, otherwise don't add to carousel.
				bool found = false;
				var cardlist = Util.FindAllLobbyCards();
				foreach (var card in cardlist)
				{
						if (card.MachineName == item.ItemName)
						{
							found = true;
							break;
						}
				}
				if (!found)
				{
					Debug.Log("lobbycard not found in lobby: " + item.ItemName);
					Destroy(instance);
					continue;
				}

				// Each accepted machine item overwrites this value, so the last one in the list
				// wins. saveMachineImg attaches its texture only if the download succeeds.
				s_lastMachineInCarousel = new LobbyCarouselBannerDataObj
				                          {
					                          Name = item.ItemName, 
					                          Image = item.CarouselImage, 
					                          Prefab = item.CarouselPrefab, 
					                          FriendlyName = item.FriendlyName
				                          };
				saveMachineImg = true;

				var button = instance.GetComponent<tk2dUIItem>();
				if (button != null)
				{
					AddStats(item.CarouselPrefab, button);
				}

				var logic = instance.GetComponent<MachineCarouselLogic>();
				logic.machineName = item.ItemName;
				logic.friendlyName = item.FriendlyName;
			}
			else if (item.CarouselType == CarouselType.Purchase)
			{
				// Check for necessary configuration
				if (string.IsNullOrEmpty(item.CarouselImage))
				{
					Destroy(instance);
					continue;
				}

				if (string.IsNullOrEmpty(item.ItemName))
				{
					Destroy(instance);
					continue;
				}

				// Fallback check for package
				PurchasePackage purchasePackage = PlatformConstants.PurchaseManager.GetPackageByName(item.ItemName);
				if (purchasePackage == null)
				{
					Debug.LogError("Purchase Carousel Card: Cannot find package: " + item.ItemName);
					Destroy(instance);
					continue;
				}

				var button = instance.GetComponent<tk2dUIItem>();
				if (button != null)
				{
					AddStats(item.CarouselPrefab, button);
				}

				var logic = instance.GetComponent<PurchaseCarouselLogic>();
				logic.PurchasePackage = purchasePackage;

			}
			else
			{
				var button = instance.GetComponent<tk2dUIItem>();
				if (button != null)
				{
					AddStats(item.CarouselPrefab, button);
				}
			}

			// The coroutine is suspended at the yield until the WWW request finishes, whether it
			// succeeds or fails.
			if (!string.IsNullOrEmpty(item.CarouselImage))
			{
				var image = item.CarouselImage;
				Debug.Log("Attempting load of: " + image);
				var imageDownload = new WWW(image);
				yield return imageDownload;
				if (string.IsNullOrEmpty(imageDownload.error))
				{
					// The 2x2 size is only a starting size, since LoadImageIntoTexture resizes the
					// texture to the downloaded image.
					var formattedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
					imageDownload.LoadImageIntoTexture(formattedTexture);
				
					var instanceSprite = instance.GetComponentInChildren<tk2dSprite>();
					if (instanceSprite != null)
					{
						tk2dSpriteCollectionData promoSpriteData = tk2dSpriteCollectionData.CreateFromTexture(
							formattedTexture,
							tk2dSpriteCollectionSize.PixelsPerMeter(32),
							new string[] { "Image" },
							new[] { new Rect(0, 0, formattedTexture.width, formattedTexture.height) },
							new[] { new Vector2(formattedTexture.width / 2f, formattedTexture.height / 2f) });
					
						instanceSprite.SetSprite(promoSpriteData, "Image");
						
						if (saveMachineImg)
						{
							s_lastMachineInCarousel.ImageData = formattedTexture;
						}
					}
					else
					{
						Debug.LogWarning("null sprite reference in carousel item, destroying item");
						Destroy(instance);
						continue;
					}
				}
				else
				{
					Debug.LogWarning("Error loading carousel image: " + image);
					// When the download fails, a Promo card is kept with its prefab art, and every
					// other type is removed.
					if (item.CarouselType != CarouselType.Promo)
					{
						Destroy(instance);
						continue;
					}
				}
			}
			// else something that doesn't require a carousel image (promotions)
			else if (item.CarouselType != CarouselType.Promo && item.CarouselType != CarouselType.Xpromo)
			{
				Debug.LogWarning("Missing carousel image url");
				Destroy(instance);
				continue;
			}


			// make sure the card isn't active
			instance.GetComponent<BoxCollider>().enabled = false;

			// Disabling every collider in the hierarchy keeps a hidden card from taking clicks
			// until the carousel shows it.
			var boxParent = instance.GetAllComponentsInChildren<BoxCollider>();
			foreach (var box in boxParent)
			{
				box.enabled = false;
			}

			Cards.Add(instance);

			positionOffset += Spacing;
		}

		// start carousel loop
		if (Cards.Count > 0 && ScrollArea != null)
		{
			// Stops the loop from an earlier Populate so that two timers never advance the same
			// carousel.
			if (CarouselCoroutine != null)
			{
				StopCoroutine(CarouselCoroutine);
				CarouselCoroutine = null;
			}

			// positionOffset starts at Spacing and only grows, so this passes whenever Spacing is
			// positive.
			if (positionOffset > 0)
			{
				CarouselCoroutine = StartCarousel();
				StartCoroutine(CarouselCoroutine);
			}
		}
	}

	/// <summary>
	/// Runs once per Populate and then never returns, because UpdateCarousel loops forever.
	/// </summary>
	private IEnumerator StartCarousel()
	{
		if (Cards.Count > 0)
		{
			Cards.Shuffle();

			// If the top banner exists in hierarchy, insert it to the start of the list so it is first in sequence
			if(InitialBanner != null)
			{
				// InitialBanner is moved into the content container so it scrolls together with
				// the other cards.
				Cards.Insert(0, InitialBanner);
				InitialBanner.transform.parent = this.ScrollArea.contentContainer.transform;
			}

			// The banner from Start goes in front only when a card with the same machine name is
			// found. That card is destroyed, and the break right after Remove keeps the foreach
			// from running over the changed list.
			if(m_initialMachineBanner)
			{
				foreach (var card in Cards)
				{
					var possibleMachineCard = card.GetComponent<MachineCarouselLogic>();
					if(possibleMachineCard != null && possibleMachineCard.machineName == s_lastMachineInCarousel.Name)
					{
						Cards.Remove(card);
						Destroy(card);
						Cards.Insert(0, m_initialMachineBanner);
						break;
					}
				}
			}

			// For example, with Spacing 18 and four cards the positions are x = 0, 18, 36 and 54,
			// and ContentLength becomes 72.
			for (var i = 0; i < Cards.Count; i++)
			{
				Cards[i].transform.localPosition = new Vector3(Spacing * i, 0);
			}
	
			ScrollArea.ContentLength = Cards.Count * Spacing;

			yield return new WaitForSeconds((float)DisplayDuration.TotalSeconds);

			TryAdvancePage(1);
		}

		yield return UpdateCarousel();
	}

	private IEnumerator UpdateCarousel()
	{
		while (true)
		{
			yield return new WaitForSeconds((float)DisplayDuration.TotalSeconds);

			// The wait equals DisplayDuration, so this check usually passes, and each tick
			// advances at most once.
			if (DateTime.Now - LastAdvanced >= DisplayDuration)
			{
				TryAdvancePage(1);
			}
		}
	}

	/// <summary>
	/// Finds the visible index from the container offset and wraps the target. For example, with x
	/// = -36 and PageSize 18, front is 2 and back is 3. Going forward from the last index wraps to
	/// 0, and going back from 0 wraps to the last index. The call is ignored while a tween is still
	/// running.
	/// </summary>
	private void TryAdvancePage(int direction)
	{
		if (IsScrolling)
		{
			return;
		}

		if (Cards == null || Cards.Count == 0 || ScrollArea == null)
		{
			return;
		}

		var scrollObject = ScrollArea.contentContainer.transform;

		int front;
		int back;
		front = (int)Mathf.Round(-scrollObject.localPosition.x / ScrollArea.PageSize);
		back = front + direction;

		if (back >= Cards.Count)
		{
			back = 0;
		}

		if (back < 0)
		{
			back = Cards.Count - 1;
		}

		// The card leaving view becomes unclickable, and only the target card is enabled.
		Cards[front].GetComponent<BoxCollider>().enabled = false;
		var boxFront = Cards[front].GetAllComponentsInChildren<BoxCollider>();
		foreach (var box in boxFront)
		{
			box.enabled = false;
		}

		Cards[back].GetComponent<BoxCollider>().enabled = true;
		var boxBack = Cards[back].GetAllComponentsInChildren<BoxCollider>();
		foreach (var box in boxBack)
		{
			box.enabled = true;
		}

		LastAdvanced = DateTime.Now;
		IsScrolling = true;

		// A 0.2 second tween whose OnComplete runs LoopCarousel, which clears IsScrolling.
		HOTween.To(scrollObject, .2f, new TweenParms().Prop("localPosition", new Vector3(-back * ScrollArea.PageSize, scrollObject.localPosition.y, scrollObject.localPosition.z)).OnComplete(LoopCarousel));

		// send view message for any banner in the carousel
		StatsManager.Instance.LogEvent("LobbyBannerView", new Dictionary<string, object> { { "source", Cards[back].ToString() } });
	}

	/// <summary>
	/// Moves the first card to ContentLength, rotates it to the end of the list, then shifts the
	/// container by +Spacing and every card by -Spacing. Positions on screen stay the same, but the
	/// visible card becomes index 0 again. With four cards at Spacing 18 and the container at -18,
	/// the old card 1 ends at x 0 with the container at 0, so the next advance targets index 1.
	/// </summary>
	private void LoopCarousel()
	{
		IsScrolling = false;

		if (Cards.Count > 1)
		{
			Cards[0].transform.localPosition = new Vector3(ScrollArea.ContentLength, Cards[0].transform.localPosition.y, Cards[0].transform.localPosition.z);

			Cards.Add(Cards[0]);
			Cards.RemoveAt(0);

			var parentPosition = ScrollArea.contentContainer.transform.localPosition;
			parentPosition.x += Spacing;
			ScrollArea.contentContainer.transform.localPosition = parentPosition;

			foreach (var g in Cards)
			{
				var p = g.transform.localPosition;
				p.x -= Spacing;
				g.transform.localPosition = p;
			}
		}
	}

	/// <summary>
	/// The click handler logs the name captured in s. Handlers are added to the event, so calling
	/// this twice on one button logs each click twice.
	/// </summary>
	private void AddStats(string s, tk2dUIItem button)
	{
		if (button != null)
		{
			button.OnClick += () =>
			{
				if (StatsManager.Instance == null)
				{
					return;
				}

				StatsManager.Instance.LogEvent("LobbyBannerClick", new Dictionary<string, object> { { "source", s } });
				Debug.Log("clicked " + s);
			};
		}
	}
}
