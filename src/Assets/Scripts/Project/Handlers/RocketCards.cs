/*
 * Turns a nested config dictionary into an album of collections of cards, rolls random card drops,
 * and tracks each user's cards and completion rewards through user resources and flags.
 * RocketCardAlbum.ParseConfig fills the album's own values, the weight and drop-rate ranges and
 * the collections, and then builds the map from card type to cards. Each collection and card keeps
 * a reference to its parent, and those references supply the album name and indexes used in the
 * user keys. Drawing a card takes two steps: a roll from 0 to 999 picks a type through the weight
 * ranges, then a uniform pick is made within that type. RocketCardDropType is a closed set of
 * three drop kinds, looked up by number or by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class RocketCardAlbum
{
	public string Name { get; private set; }
	public long CompletionBonus { get; private set; }
	/// <summary>
	/// Consecutive ranges over the 0–999 roll, each mapped to a card type. ParseTypeWeights builds
	/// them from the config's weights.
	/// </summary>
	public Dictionary<Range<int>, int> TypeWeights { get; private set; }
	/// <summary>
	/// Bet ranges mapped to a drop threshold out of 1000. An open end comes from a missing Min or
	/// Max.
	/// </summary>
	public Dictionary<Range<int>, int> DropRates { get; private set; }
	public List<RocketCardCollection> Collections { get; private set; }
	/// <summary>
	/// Every card of every collection grouped by Type. It is filled only by GenerateTypeMap, at the
	/// end of ParseCollections.
	/// </summary>
	public Dictionary<int, List<RocketCardModel>> TypeMap { get; private set; }

	/// <summary>
	/// Returns null if any required top-level key is missing, and in that case nothing is assigned.
	/// Otherwise it fills the properties in place and returns the same instance.
	/// </summary>
	public RocketCardAlbum ParseConfig(Dictionary<string, object> config)
	{
		if (!ValidateConfig(config)) { return null; }
		ParseLiterals(config);
		ParseTypeWeights(config);
		ParseDropRates(config);
		ParseCollections(config);
		return this;
	}

	public RocketCardModel RandomlySelectRocketCard()
	{
		// Roll for the type of the Rocket Card
		int typeSelectionRand = UnityEngine.Random.Range(0, 1000);
		// For example, weights {"1":700,"2":300} give 0–699 → 1 and 700–999 → 2, so a roll of 742
		// selects type 2. First throws if no range holds the roll, and the TypeMap lookup throws
		// if no card has the chosen type. Random.Range with int arguments excludes its upper
		// bound, which keeps the card index inside the list.
		int cardType = TypeWeights.Where(tw => tw.Key.ContainsValue(typeSelectionRand)).Select(tw => tw.Value).First();

		// Select a random card of that Type from the Type Map's List for that type
		return TypeMap[cardType][UnityEngine.Random.Range(0, TypeMap[cardType].Count)];
	}

	/// <summary>
	/// The bet is matched to the first range that contains it, and First throws if none does.
	/// Because the comparison uses &lt;=, a rate of 50 passes on 51 of the 1000 possible rolls.
	/// </summary>
	public bool CanDropRocketCardForBet(int bet)
	{
		// Roll for whether you can drop a card for your current bet level
		return UnityEngine.Random.Range(0, 1000) <= DropRates.Where(dr => dr.Key.ContainsValue(bet)).Select(dr => dr.Value).First();
	}

	/// <summary>
	/// True only when every card in every collection has a resource count above zero. All returns
	/// true for an empty list.
	/// </summary>
	public bool HasUserCollected(Engine.User user)
	{
		return Collections.All(c => c.HasUserCollected(user));
	}

	public bool HasUserCollectedReward(Engine.User user)
	{
		return user.HasFlag(GenerateAlbumKey());
	}

	/// <summary>
	/// Grants CompletionBonus credits and sets the flag that HasUserCollectedReward reads. The
	/// inflow's last argument is true when the user's IsFeatured resource count is exactly 1.
	/// </summary>
	public void CollectReward(Engine.User user)
	{
		user.UpdateResource(new Resource() {Name = "Credits", Count = CompletionBonus});
		user.SetFlag(GenerateAlbumKey());
		StatsManager.Instance.LogEvent("RocketCardAlbumRewardRedeemed", new Dictionary<string, object> { { "Album", Name } });
		user.Stats.TrackInflow("RocketCard_AlbumCompleted_" + Name, CompletionBonus, user.GetResource("IsFeatured").Count == 1);
	}

	string GenerateAlbumKey()
	{
		return "AlbumRewardCollected_" + Name;
	}

	void ParseLiterals(Dictionary<string, object> config)
	{
		Name = config["Name"] as string;
		CompletionBonus = Convert.ToInt64(config["CompletionBonus"]);
	}

	/// <summary>
	/// Each entry's key is a card type and its value is the width of that type's slice. Slices are
	/// laid end to end from 0 in the dictionary's enumeration order, so together they cover 0 to
	/// the sum of the weights minus 1.
	/// </summary>
	void ParseTypeWeights(Dictionary<string, object> config)
	{
		int start = 0;
		TypeWeights = new Dictionary<Range<int>, int>();
		foreach (KeyValuePair<string, object> pair in config["TypeWeights"] as Dictionary<string, object>)
		{
			int end = start + Convert.ToInt32(pair.Value) - 1;
			TypeWeights.Add(new Range<int>(start, end), Convert.ToInt32(pair.Key));
			start = end + 1;
		}
	}

	void ParseDropRates(Dictionary<string, object> config)
	{
		// Each list entry is a dictionary with a required Rate and optional Min and Max bounds.
		DropRates = (config["DropRates"] as List<object>).ToDictionary(dr => new Range<int>(getMinAsInt(dr as Dictionary<string, object>), getMaxAsInt(dr as Dictionary<string, object>)), dr => Convert.ToInt32((dr as Dictionary<string, object>)["Rate"]));
	}

	void ParseCollections(Dictionary<string, object> config)
	{
		// Each collection's list position becomes its Index, which goes into its reward flag and
		// into every card's resource key. Reordering the collections in the config therefore
		// changes which saved progress each one reads.
		Collections = (config["Collections"] as List<object>).Select((c, i) => new RocketCardCollection(this).ParseConfig(i, c as Dictionary<string, object>)).ToList();
		GenerateTypeMap();
	}

	/// <summary>
	/// Cards keep their config order within each type's list, across all collections in turn.
	/// </summary>
	void GenerateTypeMap()
	{
		TypeMap = new Dictionary<int, List<RocketCardModel>>();
		foreach (RocketCardCollection collection in Collections)
		{
			foreach (RocketCardModel card in collection.Cards)
			{
				if (!TypeMap.ContainsKey(card.Type))
				{
					TypeMap[card.Type] = new List<RocketCardModel>();
				}
				TypeMap[card.Type].Add(card);
			}
		}
	}

	static bool ValidateConfig(Dictionary<string, object> config)
	{
		return
			config != null &&
			config.ContainsKey("Name") &&
			config.ContainsKey("CompletionBonus") &&
			config.ContainsKey("TypeWeights") &&
			config.ContainsKey("DropRates") &&
			config.ContainsKey("Collections");
	}

	/// <summary>
	/// A missing Min leaves the range open downward.
	/// </summary>
	static int getMinAsInt(Dictionary<string, object> config)
	{
		return config.ContainsKey("Min") ? Convert.ToInt32(config["Min"]) : int.MinValue;
	}

	/// <summary>
	/// A missing Max leaves the range open upward.
	/// </summary>
	static int getMaxAsInt(Dictionary<string, object> config)
	{
		return config.ContainsKey("Max") ? Convert.ToInt32(config["Max"]) : int.MaxValue;
	}
}

public class RocketCardCollection
{
	public RocketCardCollection(RocketCardAlbum album)
	{
		Album = album;
	}
	public RocketCardAlbum Album { get; private set; }
	public int Index { get; private set; }
	public string Name { get; private set; }
	public long CompletionBonus { get; private set; }
	public string ImageName { get; private set; }
	public List<RocketCardModel> Cards { get; private set; }

	public RocketCardCollection ParseConfig(int index, Dictionary<string, object> config)
	{
		if (!ValidateConfig(config)) { return null; }
		Index = index;
		Name = config["Name"] as string;
		// The config key here is CompletionReward, not CompletionBonus as in the album.
		CompletionBonus = Convert.ToInt64(config["CompletionReward"]);
		ImageName = config["ImageName"] as string;
		Cards = (config["Cards"] as List<object>).Select((c, i) => new RocketCardModel(this).ParseConfig(i, c as Dictionary<string, object>)).ToList();
		return this;
	}

	public bool HasUserCollected(Engine.User user)
	{
		return Cards.All(c => c.HasUserCollected(user));
	}

	public bool HasUserCollectedReward(Engine.User user)
	{
		return user.HasFlag(GenerateCollectionKey());
	}

	public void CollectReward(Engine.User user)
	{
		user.UpdateResource(new Resource() {Name = "Credits", Count = CompletionBonus});
		user.SetFlag(GenerateCollectionKey());
		StatsManager.Instance.LogEvent("RocketCardCollectionRewardRedeemed", new Dictionary<string, object> { { "Collection", Name }, { "Album", Album.Name } });
		user.Stats.TrackInflow("RocketCard_CollectionCompleted_" + Album.Name + "_" + Index, CompletionBonus, user.GetResource("IsFeatured").Count == 1);
	}

	string GenerateCollectionKey()
	{
		// The flag name includes the album name and the collection's position, so it is unique per
		// album and collection.
		return "CollectionRewardCollected_" + Album.Name + "_" + Index;
	}

	static bool ValidateConfig(Dictionary<string, object> config)
	{
		return config != null && config.ContainsKey("Name") && config.ContainsKey("CompletionReward") && config.ContainsKey("ImageName") && config.ContainsKey("Cards");
	}
}

public class RocketCardModel
{
	public RocketCardModel(RocketCardCollection collection)
	{
		Collection = collection;
	}
	public RocketCardCollection Collection { get; private set; }
	public string Name { get; private set; }
	public string ImageName { get; private set; }
	public int Type { get; private set; }
	public int Index { get; private set; }

	/// <summary>
	/// Type becomes the TypeMap key and is logged as Rarity when the card is granted. Index is the
	/// card's position in its collection's list.
	/// </summary>
	public RocketCardModel ParseConfig(int index, Dictionary<string, object> config)
	{
		if (!ValidateConfig(config)) { return null; }
		Name = config["Name"] as string;
		ImageName = config["ImageName"] as string;
		Type = Convert.ToInt32(config["Type"]);
		Index = index;
		return this;
	}

	/// <summary>
	/// Adds one to the card's resource and logs the grant.
	/// </summary>
	public void UserCollect(Engine.User user)
	{
		UserUpdate(user, 1);
		StatsManager.Instance.LogEvent("RocketCardGrant", new Dictionary<string, object> { { "Name", Name }, { "Rarity", Type } });
	}

	public void UserRemove(Engine.User user)
	{
		UserUpdate(user, -1);
	}

	/// <summary>
	/// UserCollect adds one and UserRemove subtracts one. A card granted twice therefore still
	/// counts as collected after one removal.
	/// </summary>
	public bool HasUserCollected(Engine.User user)
	{
		return user.GetResource(GenerateResourceKey()).Count > 0;
	}

	void UserUpdate(Engine.User user, int count)
	{
		user.UpdateResource(new Resource() {Name = GenerateResourceKey(), Count = count});
	}

	string GenerateResourceKey()
	{
		// Card 3 of collection 1 gets "3_1_" followed by the URL-escaped album name.
		return Index + "_" + Collection.Index + "_" + WWW.EscapeURL(Collection.Album.Name);
	}

	static bool ValidateConfig(Dictionary<string, object> config)
	{
		return config != null && config.ContainsKey("Name") && config.ContainsKey("ImageName") && config.ContainsKey("Type");
	}

}

/// <summary>
/// The constructor is private, so only the three static instances exist and can be compared by
/// reference.
/// </summary>
public sealed class RocketCardDropType
{
	public static readonly RocketCardDropType PACK = new RocketCardDropType(5, "Pack");
	public static readonly RocketCardDropType REGULAR = new RocketCardDropType(3, "Regular");
	public static readonly RocketCardDropType INDIVIDUAL = new RocketCardDropType(1, "Individual");

	public string Name { get; private set; }
	public int Value { get; private set; }

	RocketCardDropType(int value, string name)
	{
		Name = name;
		Value = value;
	}

	/// <summary>
	/// Any value other than 5 or 3 falls back to INDIVIDUAL.
	/// </summary>
	public static RocketCardDropType FromInt(int value)
	{
		if (value == PACK.Value) { return PACK; }
		if (value == REGULAR.Value) { return REGULAR; }
		return INDIVIDUAL;
	}

	public static RocketCardDropType FromString(string value)
	{
		// "RocketCard" is ten characters long, so "RocketCardPack" becomes "Pack". Matching is
		// case-sensitive, and unknown names fall back to INDIVIDUAL.
		if (value.Contains("RocketCard")) { value = value.Substring(10); }
		if (value == PACK.Name) { return PACK; }
		if (value == REGULAR.Name) { return REGULAR; }
		return INDIVIDUAL;
	}

	public override string ToString()
	{
		return Name;
	}
}
