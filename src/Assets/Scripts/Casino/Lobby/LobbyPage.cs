/*
 * Lays out the lobby as a horizontal strip of columns, each holding two single-height cards or one
 * taller card, and tracks which cards take part in shine effects and visibility culling. Populate
 * walks the layout items, advancing a column and row cursor, and asks AddCard to choose a prefab
 * and position for each item. PopulateCard then parents, fills and wires the card, then appends it
 * to EnabledCards. Populate must run before ShineRandom or ToggleVisibleCards, since they read
 * EnabledCards and the Columns count it leaves behind.
 */
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LobbyPage : MonoBehaviour
{
	/// <summary>
	/// Size of one grid cell in local units; every card x is a multiple of the width and every row
	/// z is a negative multiple of the height.
	/// </summary>
	public float SingleCardWidth;
	public float SingleCardHeight;
	/// <summary>
	/// Set by Populate to the number of layout columns used, counting a half-filled last column;
	/// ToggleVisibleCards rejects columns outside this range.
	/// </summary>
	public int Columns;

	public Transform CardParent;
	public LobbyCard SingleCardPrefab;
	public LobbyCard TallCardPrefab;
	public LobbyCard BigCardPrefab;
	public LobbyCard DeluxeSmallCardPrefab;

	public VIPBannerLogic VIPLobbyCard;

	public LobbyPage()
	{
		// Created here so PopulateCard can append to it before anything else assigns the list.
		EnabledCards = new List<LobbyCard>();
	}

	public Action<LobbyCard> OnCardClick { get; set; }
	
	protected LobbyLayoutConfig Config { get; set; }

	protected LobbyCard[] Cards1x1 { get; set; }
	protected LobbyCard[] Cards1x2 { get; set; }
	protected LobbyCard[] Cards2x2 { get; set; }

	protected int NextShineCardIndex { get; set; }

	public List<LobbyCard> EnabledCards { get; set; }
	public Action<float> CenterOnCard { get; set; }

	public LobbyCard MostRecentlyUnlockedCard { get; set; }

	/// <summary>
	/// Static, so the most recent Populate on any page overwrites these three featured cards.
	/// </summary>
	public static LobbyCard FeaturedPointer { get; set; }
	public static LobbyCard FeaturedCardSingle { get; set; }
	public static LobbyCard FeaturedCardTall { get; set; }

	void Start()
	{
	}

	public void ShineRandom()
	{
		if(this.EnabledCards == null || this.EnabledCards.Count == 0)
			return;

		// Steps a fixed stride modulo the card count, so the index stays in range even though
		// Populate seeds it from the item count. With 5 cards and index 0, the next is 811 % 5 =
		// 1.
		NextShineCardIndex = (NextShineCardIndex + 811) % this.EnabledCards.Count;
		if(this.EnabledCards[NextShineCardIndex] != null)
		{
			this.EnabledCards[NextShineCardIndex].Shine();
		}
	}

	public virtual void Populate(LobbyLayoutConfig layoutConfig)
	{
		Config = layoutConfig;

		// May exceed the enabled card count, which ShineRandom's modulo absorbs.
		NextShineCardIndex = UnityEngine.Random.Range(0, Config.LobbyItems.Count);

		var list = UserManager.Instance.User.LastBundleConfig.Bundles;
		int col = 0;
		int row = 0;

		for (int i = 0; i < Config.LobbyItems.Count; i++) {

			//Featured Machine - skip its regular slot when it falls within the first 8 columns
			if (UserManager.Instance.GetExperiment("FeaturedMachine") == 1 && UserManager.Instance.User.FeaturedMachines.Count > 0 && UserManager.Instance.User.Level.LevelNum>7 && col < 8 && Config.LobbyItems[i].Name == UserManager.Instance.User.FeaturedMachines[0]) {
				// Skipping moves to the next item, so the featured machine's own entry is not
				// placed; if it is the last item, the loop ends.
				if (i >= Config.LobbyItems.Count - 1) {
					break;
				} else {
					i++;
				}
			}

			LobbyItem lobbycard = Config.LobbyItems[i];
			
			Engine.BundleDescription bundle = list.FirstOrDefault(b => b.Name == lobbycard.Name);

			//if there is a 1x2 in the row, move to the next column	
			if (lobbycard.Size == CardSize.Double || LobbyCard.IsDeluxeTall (lobbycard.Size) || lobbycard.Size == CardSize.DeluxeBig) {
				if(row==1){
					col++;
					row=0;
				}
			}

			//Featured Machine - place at slot 3
			if (UserManager.Instance.GetExperiment("FeaturedMachine") == 1 && UserManager.Instance.User.FeaturedMachines.Count > 0 && UserManager.Instance.User.Level.LevelNum > 7 && col == 3) {
				string machine=UserManager.Instance.User.FeaturedMachines[0];
				var featuredBundle=list.FirstOrDefault(b => b.Name == machine);
				LobbyItem featuredLobbyItemSize=Config.LobbyItems.FirstOrDefault(item => item.Name == machine);
				if(featuredLobbyItemSize!=null){

					// Creates a pointer, a single and a tall card for the featured machine, then
					// hides the ones that don't match its real size. These cards never join
					// EnabledCards.
					if(featuredLobbyItemSize.Size==CardSize.Single || featuredLobbyItemSize.Size==CardSize.Double ) {
						FeaturedPointer=AddCard(col, new LobbyItem(){Name=machine, Size=CardSize.Single, IsNew=false}, featuredBundle, 0, LobbyCard.CardState.FeaturedPointer);
						FeaturedCardSingle=AddCard(col, new LobbyItem(){Name=machine, Size=CardSize.Single, IsNew=false}, featuredBundle, 1, LobbyCard.CardState.Featured);
						FeaturedCardTall=AddCard(col, new LobbyItem(){Name=machine, Size=CardSize.Double, IsNew=false}, featuredBundle, 0, LobbyCard.CardState.Featured);
					
						switch(featuredLobbyItemSize.Size) {
						case CardSize.Double:
							FeaturedPointer.gameObject.SetActive(false);
							FeaturedCardSingle.gameObject.SetActive(false);
							break;
						case CardSize.Single:
							FeaturedCardTall.gameObject.SetActive(false);
							break;
						}
					}
				
				}
				StatsManager.Instance.LogEvent("FeaturedMachineDisplayed", new Dictionary<string, object> {
					{ "machine", UserManager.Instance.User.FeaturedMachines[0] }
				});
				col++;
			}

			CardSize size = lobbycard.Size;
			
			LobbyCard.CardState c;
			if (lobbycard.VIPTier > 0)
			{
				c = lobbycard.IsNew ? LobbyCard.CardState.NewVIP : LobbyCard.CardState.VIP;
			}
			else
			{
				c = lobbycard.IsNew ? LobbyCard.CardState.New : LobbyCard.CardState.Standard;
			}
			
			LobbyCard card = AddCard(col, lobbycard, bundle, row, c);
			
			// A missing DeluxeTall prefab yields null, and the cursor stays put so the next item
			// takes the slot.
			if(card == null){
				continue;
			}
			
			switch(size)
			{
			case CardSize.Double:
			case CardSize.DeluxeTall:
				++col;
				break;
			case CardSize.DeluxeBig:
				col += 2;
				break;
			default:
				// Single and DeluxeSmall cards fill row 0, then row 1, then move to the next
				// column.
				row = (row + 1) % 2;
				if(row == 0)
				{
					++col;
				}
				break;
			}
		}

		if (row == 1) {
			col++;
		}

		Columns = col;
	}

	private LobbyCard AddCard(int column, LobbyItem card, Engine.BundleDescription bundle, int y, LobbyCard.CardState cardState)
	{
		UnlockMachinesModifier unlockMod = Modifier.GetActive<UnlockMachinesModifier>();
		// An "All" entry in the modifier's machine list unlocks every card.
		bool allUnlocked = unlockMod != null && (Radical.IndexOf(unlockMod.Machines, "All") != -1);

		float x = 0;
		float z = 0;
		UnityEngine.Object prefab = null;

		bool useRemoteAsset = false;
		
		// A bundle in the remote map loads its card from there; otherwise Resources supplies it.
		// Null prefabs fall back per size below.
		if(Util.RemoteDeluxeLobbyCardMap.ContainsKey(bundle.Name)){
			
			useRemoteAsset=true;
			prefab=Util.RemoteDeluxeLobbyCardMap[bundle.Name].LoadAsset(bundle.Name+"LobbyCard");

		}else {
			prefab = Resources.Load<LobbyCard>("LobbyCards/" + bundle.Name + "LobbyCard");
		}

		LobbyCard instance = null;

		switch (card.Size)
		{
		case CardSize.DeluxeBig:
			if(prefab == null)
			{
				prefab = BigCardPrefab;
			}

			instance = GameObject.Instantiate(prefab as LobbyCard);

			// Big cards are offset half a cell right and half a cell down, centring them in their
			// two columns.
			x = column * SingleCardWidth + (SingleCardWidth / 2.0f);
			z = -SingleCardHeight / 2.0f;

			break;
		case CardSize.Double:
			if(prefab == null)
			{

				prefab = TallCardPrefab;
			}

			instance = GameObject.Instantiate(prefab as LobbyCard);

			x = column * SingleCardWidth;
			z = -SingleCardHeight / 2.0f;

			break;
		case CardSize.DeluxeTall:
			if(prefab == null)
			{
				Debug.LogWarning("Missing lobbycard prefab: " + bundle.Name + "LobbyCard");
				// DeluxeTall has no default prefab to fall back on.
				return null;
			}			

			if(useRemoteAsset){
					var root=GameObject.Instantiate(prefab) as GameObject;
					var allComp=root.GetAllComponentsInChildren<Renderer>();
					foreach(var p in allComp){
						if(p!=null){
							foreach(var mat in p.materials){
								// Replaces each material's shader with whatever Shader.Find
								// returns for the same name.
								mat.shader=Shader.Find(mat.shader.name);
							}
						}
					}
					if(root!=null){
						instance = root.GetComponent<LobbyCard>();
					}
			}else {
				instance = GameObject.Instantiate((LobbyCard)prefab);
			}


			x = column * SingleCardWidth;
			z = -SingleCardHeight / 2.0f;

			break;
		case CardSize.DeluxeSmall:
			// Always uses the deluxe small prefab, ignoring any loaded one; 4.6f is a fixed extra
			// vertical offset.
			prefab = DeluxeSmallCardPrefab;

			instance = GameObject.Instantiate(prefab as LobbyCard);

			x = column * SingleCardWidth;
			z = y * -SingleCardHeight - 4.6f;

			break;
		case CardSize.Single:
			if(prefab == null)
			{
				prefab = SingleCardPrefab;
			}

			instance = GameObject.Instantiate(prefab as LobbyCard);

			x = column * SingleCardWidth;
			z = y * -SingleCardHeight;

			break;
		}

		if(instance == null)
		{
			return null;
		}
		
		PopulateCard(bundle,card, cardState, instance, x, z, allUnlocked, unlockMod);

		return instance;
	}

	private void PopulateCard(Engine.BundleDescription bundle, LobbyItem lobbyItem, LobbyCard.CardState cardState, LobbyCard instance, float xPos, float yPos, bool allUnlocked, UnlockMachinesModifier unlockMod)
	{
		instance.transform.parent = CardParent;
		instance.transform.localPosition = new Vector3(xPos, yPos);

		// Unlocked if everything is unlocked, the modifier names this bundle, or the active
		// challenge targets it; && binds before ||, so each clause stands alone.
		bool unlocked = allUnlocked || unlockMod != null && Radical.IndexOf(unlockMod.Machines, bundle.Name) != -1 || (ChallengeManager.Instance.ActiveChallenge != null && Radical.IndexOf(ChallengeManager.Instance.ActiveChallenge.TargetMachines, bundle.Name) != -1);
		instance.Populate(bundle, lobbyItem, unlocked, cardState);
		instance.OnClick += b => { if(OnCardClick != null) OnCardClick(instance); };
		// Centring on a card reports its x shifted by one cell width.
		instance.CenterOn = (t) => CenterOnCard(t.localPosition.x + SingleCardWidth);

		if (UserManager.Instance.LastLobbyStatus.ContainsKey (bundle.Name)) {
			bool lastShown=UserManager.Instance.LastLobbyStatus[bundle.Name];
			// The stored value is the previous CanShowLock result. A card that could show its lock
			// last time and now reports a natural unlock becomes the most recently unlocked card.
			if(instance.WasNaturallyUnlocked() && lastShown){
				MostRecentlyUnlockedCard=instance;
			}
		}

		UserManager.Instance.LastLobbyStatus [bundle.Name] = instance.CanShowLock ();

		// Featured cards stay out of EnabledCards, so shining and culling never touch them.
		if (cardState != LobbyCard.CardState.Featured && cardState != LobbyCard.CardState.FeaturedPointer) {
			EnabledCards.Add (instance);
		}

	}

	public List<LobbyCard> GetEnabledCards()
	{
		return EnabledCards;
	}

	public int GetNearestColumn(float pos)
	{
		// Scroll positions grow negative as the strip moves left. With width 100, pos -250 gives
		// Math.Round(2.5), which is 2 under banker's rounding.
		return (int)Math.Round(-pos / SingleCardWidth);
	}

	public void ToggleVisibleCards(int col)
	{
		if (col < 0 || col >= Columns) {
			return;
		}
		
		// Keeps the cards in columns col-2 through col+3 active and deactivates the rest, using
		// indices into EnabledCards.
		int start = EnabledCardIndexAtColumn(col - 2);
		int end = EnabledCardIndexAtColumn(col + 4);

		for (int i = 0; i < start; ++i) {
			if (EnabledCards [i].gameObject.activeSelf) {
				EnabledCards [i].gameObject.SetActive (false);
			}
		}
		
		for (int i = start; i < end; ++i) {
			
			if (i < 0)
				continue;
			
			if (i >= EnabledCards.Count) {
				break;
			}
			
			if (!EnabledCards [i].gameObject.activeSelf) {
				EnabledCards [i].gameObject.SetActive (true);
			}
		}
		
		for (int i = end; i < EnabledCards.Count; ++i) {
			if (EnabledCards [i].gameObject.activeSelf) {
				EnabledCards [i].gameObject.SetActive (false);
			}
		}
	}
	
	/// <summary>
	/// Counts distinct x positions in list order, which relies on cards being appended left to
	/// right. A DeluxeBig card counts as one column here, and featured cards are absent. With x
	/// values 0, 0, 100, 200, 200, asking for column 2 returns index 3. Columns past the end give
	/// Count.
	/// </summary>
	private int EnabledCardIndexAtColumn(int col)
	{
		if (col <= 0) {
			return 0;
		}
		
		int colCount = 0;
		LobbyCard lobbyCard = EnabledCards [0];
		
		for (int i = 1; i < EnabledCards.Count; ++i) {
			
			if (Mathf.Approximately(lobbyCard.transform.localPosition.x, EnabledCards [i].transform.localPosition.x))
				continue;
			
			lobbyCard = EnabledCards [i];			
			colCount++;
			
			if (colCount == col) {
				return i;
			}
		}
		
		return EnabledCards.Count;
	}
}
