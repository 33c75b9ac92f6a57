using System.Collections;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The lobby scene's base: scrolling, carousel, cross promotion card and the way into a machine.
/// </summary>
public class LobbyBaseBehaviour : MonoBehaviour
{
	public GameObject CreditWinPrefab;
	public GameObject CreditEmitter;
	public tk2dUIItem ScrollLeftButton;
	public tk2dUIItem ScrollRightButton;
	public float CenterOnCardTime = 0.4f;

	private bool m_transitioning;

	/// <summary>
	/// Part of the scroll range one press of a scroll button moves.
	/// </summary>
	public float ScrollButtonInterval { get; set; }

	public virtual tk2dUIScrollableArea BaseScrollArea
	{
		get { return null; }
	}

	public virtual void Start()
	{
		// the legacy machines' game state machine: booted or back from a machine, it is now in the lobby
		// (GameLogic.Start moves it on to playing)
		BaseState state = GameStateMachine.Instance.CurrentState;
		if (state == null || state is InitLoadingGameState)
		{
			GameStateMachine.Instance.TransitionTo(new LobbyGameState());
		}

		if (ScrollLeftButton != null)
		{
			ScrollLeftButton.OnClick += () => ScrollBy(-ScrollButtonInterval);
		}
		if (ScrollRightButton != null)
		{
			ScrollRightButton.OnClick += () => ScrollBy(ScrollButtonInterval);
		}

		// the map's cards name the machine to open
		foreach (MapCard card in FindObjectsOfType<MapCard>())
		{
			card.OnPlayClicked += (sender, e) => TransitionToSlot(e.MachineName, e.LoadType, (DownloadableLobbyCard)sender);
		}
	}

	public virtual void Update()
	{
		tk2dUIScrollableArea area = BaseScrollArea;
		if (area == null)
		{
			return;
		}
		if (ScrollLeftButton != null)
		{
			ScrollLeftButton.gameObject.SetActive(area.Value > 0f);
		}
		if (ScrollRightButton != null)
		{
			ScrollRightButton.gameObject.SetActive(area.Value < 1f);
		}
	}

	/// <summary>
	/// Runs once the lobby is built: the carousel and the cross promotion card.
	/// </summary>
	public void PostStart()
	{
		LoadCarousel();

		CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();
		if (promo != null && promo.Placements.ContainsKey(CrossPromotion.Placement.LobbyCard))
		{
			CrossPromotionManager.GetCrossPromoImage(promo, CrossPromotion.Placement.LobbyCard, promoSpriteData =>
			{
				if (this != null && promoSpriteData != null)
				{
					ShowPromoImage(promo, promoSpriteData);
				}
			});
		}
	}

	/// <summary>
	/// Scrolls so that lobby position <paramref name="x"/> is in the middle of the view.
	/// </summary>
	public void CenterLobbyOnCard(float x)
	{
		tk2dUIScrollableArea area = BaseScrollArea;
		if (area == null)
		{
			return;
		}
		float range = area.ContentLength - area.VisibleAreaLength;
		float target = range > 0f ? Mathf.Clamp01((x - area.VisibleAreaLength / 2f) / range) : 0f;
		HOTween.Kill(area);
		HOTween.To(area, CenterOnCardTime, new TweenParms().Prop("Value", target).Ease(EaseType.EaseOutQuad));
	}

	private void ScrollBy(float amount)
	{
		tk2dUIScrollableArea area = BaseScrollArea;
		if (area == null)
		{
			return;
		}
		HOTween.Kill(area);
		HOTween.To(area, CenterOnCardTime, new TweenParms().Prop("Value", Mathf.Clamp01(area.Value + amount)).Ease(EaseType.EaseOutQuad));
	}

	public void TransitionToSlot(BundleDescription bundle, DownloadableLobbyCard card)
	{
		TransitionToSlot(bundle.Name, bundle.LoadType, card);
	}

	/// <summary>
	/// Leaves the lobby for a machine. A remote machine not in the cache is first downloaded on its card.
	/// </summary>
	public void TransitionToSlot(string machineName, string loadType, DownloadableLobbyCard card = null)
	{
		if (m_transitioning)
		{
			return;
		}
		m_transitioning = true;

		StopMusic();
		PauseCreditView();

		BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == machineName);
		if (bundle != null && loadType != null && loadType.ToLower() == "remote" && card != null && card.DownloadProgressBar != null
		    && !Caching.IsVersionCached(AssetBundleManager.GetBundleUrl(bundle), bundle.Version))
		{
			StartCoroutine(DownloadThenLoad(bundle, card));
		}
		else
		{
			GameLogic.JumpToMachine(machineName, loadType, GameLogic.IsHighRoller(machineName));
		}
	}

	private IEnumerator DownloadThenLoad(BundleDescription bundle, DownloadableLobbyCard card)
	{
		card.DownloadProgressBar.gameObject.SetActive(true);
		using (WWW download = WWW.LoadFromCacheOrDownload(AssetBundleManager.GetBundleUrl(bundle), bundle.Version))
		{
			while (!download.isDone)
			{
				card.DownloadProgressBar.Value = download.progress;
				yield return null;
			}
			card.DownloadProgressBar.gameObject.SetActive(false);

			if (!string.IsNullOrEmpty(download.error))
			{
				Debug.LogWarning("Could not download " + bundle.Name + ": " + download.error);
				m_transitioning = false;
				StartMusic();
				StartCreditView();
				yield break;
			}
			if (download.assetBundle != null)
			{
				download.assetBundle.Unload(false);
			}
		}

		UpdateCardDownloadStatus(bundle.Name);
		GameLogic.JumpToMachine(bundle.Name, bundle.LoadType, GameLogic.IsHighRoller(bundle.Name));
	}

	public virtual void ShowPromoImage(CrossPromotion promo, tk2dSpriteCollectionData promoSpriteData)
	{
	}

	public virtual void ShowUserMod(UserMod userMod)
	{
	}

	/// <summary>
	/// Fly-up credits after the player was credited outside the lobby's own flows.
	/// </summary>
	public virtual void EmitCoinDoobers()
	{
		if (CreditWinPrefab != null && CreditEmitter != null)
		{
			Instantiate(CreditWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
		}
	}

	public virtual void StopMusic()
	{
	}

	public virtual void StartMusic()
	{
	}

	public virtual void PauseCreditView()
	{
	}

	public virtual void StartCreditView()
	{
	}

	protected virtual void LoadCarousel()
	{
	}

	public virtual void UpdateCardDownloadStatus(string machineName)
	{
	}
}
