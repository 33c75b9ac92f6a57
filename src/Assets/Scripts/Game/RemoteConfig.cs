/*
 * Loads the game's remote config, a nested dictionary of experiments, purchase packages, sales,
 * offers, events and other sections, and pushes each section into the matching singleton manager.
 * LoadFromWeb downloads a gzip copy and falls back to plain text; LoadFromDisk chooses between a
 * saved copy and the copy bundled in the app. Both paths end in PopulateConfigData, which parses
 * experiments and purchase data on every call and parses the other sections only when their keys
 * exist. UpdateGameFromConfig must run after a populate, because it turns the stored
 * ExperimentOverrides into per-user experiment values and the GameConfig variant choices that
 * depend on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using Engine;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

/// <summary>
/// Loads a config info from the web or disk.
/// Designed to get called before the game loads so features can be switched remotely.
/// </summary>
public class RemoteConfig
{
	public const string CONFIG_NAME = "Config.txt";
	public const string COMPRESSED_SUFFIX = ".gz";

	/// <summary>
	/// Holds -2 until PopulateConfigData first runs; after that it holds the version read from the
	/// most recently applied config object.
	/// </summary>
	protected static int lastLoadedVersion = -2;

	/// <summary>
	/// Names where the last applied config came from: "CompressedWeb", "Web", "Disk" or "App". It
	/// stays null until a load succeeds.
	/// </summary>
	public static string CONFIG_LOADED_FROM = null;
	
	/// <summary>
	/// Set by PopulateConfigData and never cleared here, so it stays true after a failed web load
	/// if an earlier load worked.
	/// </summary>
	public bool Loaded = false;
	/// <summary>
	/// Checked after each download finishes, so a caller that gave up waiting can stop a late
	/// response from overwriting config it already applied.
	/// </summary>
	public bool CancelWebLoad = false;
	/// <summary>
	/// Replaced by ParseExperiments on each populate and read later by UpdateGameFromConfig.
	/// </summary>
	public List<Experiment> ExperimentOverrides = new List<Experiment>();

	public static int LastLoadedVersion
	{
		get
		{
			return lastLoadedVersion;
		}
	}

	/// <summary>
	/// Loads from the web and skips the disk.
	/// </summary>
	/// <returns>The from web.</returns>
	public IEnumerator LoadFromWeb()
	{
		// Seconds since the Unix epoch, appended as "?t=" so every request URL is different and a
		// URL-keyed cache cannot return an earlier copy.
		int timestamp = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
		
		using (WWW compressedFile = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + RemoteConfig.CONFIG_NAME + COMPRESSED_SUFFIX + "?t=" + timestamp))
		{
			yield return compressedFile;
			
			if (CancelWebLoad)
				yield break;
			
			// A null result means the compressed copy was missing or unreadable, and control falls
			// through to the plain-text download below.
			Dictionary<string, object> onWebCompressedConfigObject = Util.LoadCompressedConfigObjectFromWeb(compressedFile, RemoteConfig.CONFIG_NAME);
			
			if (onWebCompressedConfigObject != null)
			{
				PopulateConfigData(onWebCompressedConfigObject);
				CONFIG_LOADED_FROM = "CompressedWeb";
				
				// Stopping here keeps the plain-text file from being fetched once the compressed
				// copy has been applied.
				yield break;
			}
		}
		
		using (WWW remoteFile = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + RemoteConfig.CONFIG_NAME + "?t=" + timestamp))
		{
			yield return remoteFile;

			if (CancelWebLoad)
				yield break;

			Dictionary<string, object> onWebConfigObject = Util.LoadDeserializedConfigObjectFromWeb(remoteFile, RemoteConfig.CONFIG_NAME);
			
			// When both downloads fail, nothing is populated and Loaded and CONFIG_LOADED_FROM
			// keep their previous values.
			if (onWebConfigObject == null)
				yield break;
			
			PopulateConfigData(onWebConfigObject);
			CONFIG_LOADED_FROM = "Web";
		}
	}
	
	public void LoadFromDisk()
	{
		Dictionary<string, object> onAppConfigObject = Util.LoadDeserializedConfigObjectFromApp("Config");
		Dictionary<string, object> onDiskConfigObject = Util.LoadDeserializedConfigObjectFromDisk(RemoteConfig.CONFIG_NAME);
		
		// The saved copy wins only when it exists and Util.IsNewerVersionThan ranks it above the
		// bundled copy; otherwise the bundled config is applied.
		if (onDiskConfigObject != null && Util.IsNewerVersionThan(onDiskConfigObject, onAppConfigObject))
		{
			PopulateConfigData(onDiskConfigObject);
			CONFIG_LOADED_FROM = "Disk";
		}
		else
		{
			PopulateConfigData(onAppConfigObject);
			CONFIG_LOADED_FROM = "App";
		}
	}

	/// <summary>
	/// Every section is optional except PurchaseConfig, which only logs an error when absent.
	/// Skipped sections leave each manager's state from the previous populate untouched.
	/// </summary>
	public void PopulateConfigData(Dictionary<string, object> configObject)
	{
		ParseExperiments(configObject);
		ParsePurchaseConfig(configObject);
		
		if (configObject.ContainsKey("StartingResources"))
		{
			ParseStartingResources(configObject);
		}
		
		if (configObject.ContainsKey("Events"))
		{
			ParseGameEvents(configObject);
		}
		
		if (configObject.ContainsKey("Challenges"))
		{
			ParseChallenges(configObject);
		}
		
		if (configObject.ContainsKey("PiggyBanks"))
		{
			ParsePiggyBanks(configObject);
		}

		if (configObject.ContainsKey("RTTournaments"))
		{
			ParseTournaments(configObject);
		}
		
		if (configObject.ContainsKey("RocketCards"))
		{
			ParseRocketCards(configObject);
		}

		if (configObject.ContainsKey("Notifications"))
		{
			ParseNotifications(configObject);
		}

		if (configObject.ContainsKey("Campaign"))
		{
			ParseCampaign(configObject);
		}
		
		// The version is recorded only after every section parser has run, so an exception in any
		// parser leaves the version and Loaded unchanged.
		lastLoadedVersion = Util.GetVersionFromObject(configObject);
		
		Loaded = true;
	}

	/// <summary>
	/// Returns quietly when the tournament manager singleton does not exist yet, so the address is
	/// set only on a populate that runs after that manager is created.
	/// </summary>
	private void ParseTournaments(Dictionary<string, object> configObject)
	{
		RTTournamentManager tournamentManager = RTTournamentManager.Instance;

		if (tournamentManager == null)
		{
			return;
		}

		Dictionary<string,object> tournamentConfig = configObject["RTTournaments"] as Dictionary<string,object>;

		if (tournamentConfig == null)
		{
			return;
		}

		if(tournamentConfig.ContainsKey("Address"))
		{
			List<object> addresses = tournamentConfig["Address"] as List<object>;
			// VIPTierRequirement is read from the top level of the config, not from the
			// RTTournaments section, and defaults to 0 when absent.
			int vipReq = configObject.ContainsKey("VIPTierRequirement") ? (int)configObject["VIPTierRequirement"] : 0;

			// The second address goes to users whose VIP tier meets the requirement. With
			// ["a","b"], a requirement of 3 and a tier of 2, the first check fails and "a" is
			// used.
			if (addresses.Count > 1 && VIPUserEx.CalculateVIPTier(UserManager.Instance.User) >= vipReq)
			{
				tournamentManager.IPAddress = addresses[1] as string;
			}
			else if (addresses.Count > 0)
			{
				tournamentManager.IPAddress = addresses[0] as string;
			}
		}
	}

	private void ParseRocketCards(Dictionary<string, object> configObject)
	{
		// Resetting first means each populate replaces the album set instead of adding to it.
		RocketCardManager.Instance.ResetAlbum();

		Dictionary<string,object> rcConfig = configObject["RocketCards"] as Dictionary<string,object>;

		if(rcConfig.ContainsKey("Albums"))
		{
			List<object> albums = rcConfig["Albums"] as List<object>;

			foreach(object album in albums)
			{
				RocketCardManager.Instance.RegisterAlbum(new RocketCardAlbum().ParseConfig(album as Dictionary<string,object>));
			}
		}
	}

	private void ParseExperiments(Dictionary<string,object> configObject)
	{
		List<object> experiments;
		
		// The Android-specific list takes precedence; the generic list is read only when no
		// Android list exists.
		if (configObject.ContainsKey("ExperimentsAndroid"))
		{
			experiments = configObject["ExperimentsAndroid"] as List<object>;
		}
		else if (configObject.ContainsKey("Experiments"))
		{
			experiments = configObject["Experiments"] as List<object>;
		}
		else
		{
			experiments = new List<object>();
		}

		// When the key holds something other than a list, the cast yields null and the previous
		// ExperimentOverrides are kept.
		if (experiments != null)
		{
			ExperimentOverrides = new List<Experiment>();

			foreach (object experiment in experiments)
			{
				Experiment tempExperiment = new Experiment();
				Dictionary<string,object> experimentObject = experiment as Dictionary<string,object>;
				
				if (experimentObject == null)
				{
					continue;
				}

				// Salt starts as the Name of a freshly built Experiment, that is, before Name is
				// assigned below, and is replaced only when the entry has its own Salt.
				string salt = tempExperiment.Name;

				if (experimentObject.ContainsKey("Salt"))
				{
					salt = experimentObject["Salt"] as string;
				}
			
				// Entries missing Name, Type or Value are dropped silently. HashMethod is optional
				// and otherwise keeps the Experiment default.
				if (!experimentObject.ContainsKey("Name"))
				{
					continue;
				}

				if (!experimentObject.ContainsKey("Type"))
				{
					continue;
				}

				if (!experimentObject.ContainsKey("Value"))
				{
					continue;
				}

				if (experimentObject.ContainsKey("HashMethod"))
				{
					tempExperiment.HashMethod = experimentObject["HashMethod"] as string;
				}

				tempExperiment.Name = experimentObject["Name"] as string;
				tempExperiment.Salt = salt;
				tempExperiment.Type = experimentObject["Type"] as string;
				// Convert.ToInt32 accepts any numeric type the deserializer produced, as well as
				// numeric strings.
				tempExperiment.Value = Convert.ToInt32(experimentObject["Value"]);
			
				ExperimentOverrides.Add(tempExperiment);
			}
		}
	}
	
	/// <summary>
	/// Packages must be parsed first: ParsePackages ends with InitPackages, and ParseSpecialOffers
	/// later validates package names through GetPackageByName.
	/// </summary>
	private void ParsePurchaseConfig(Dictionary<string, object> configObject)
	{
		if (!configObject.ContainsKey("PurchaseConfig"))
		{
			Debug.LogError("No purchase conig found.");
			return;
		}

		Dictionary<string, object> purchaseConfig = configObject["PurchaseConfig"] as Dictionary<string, object>;
		
		ParsePackages(purchaseConfig);
		
		// Display sets are cleared before the pages are re-added, so a page missing from the new
		// config loses its old set.
		PlatformConstants.PurchaseManager.ResetPageDisplaySet();

		ParseDisplaySet(purchaseConfig, "MainPage");

		ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
		if(resourceConfig != null)
		{
			// The resource config can add one extra page name to the fixed list below; it is
			// parsed only when such a config exists.
			ParseDisplaySet(purchaseConfig, resourceConfig.PurchasePageName);
		}
		ParseDisplaySet(purchaseConfig, "OutOfCreditsPage");
		ParseDisplaySet(purchaseConfig, "SalePage");
		ParseDisplaySet(purchaseConfig, "VIPPage");
		ParseDisplaySet(purchaseConfig, "PiggyBankPage");

		ParseSales(purchaseConfig);
		ParseSpecialOffers(purchaseConfig);
	}

	/// <summary>
	/// Sales are cleared only when the config contains a Sales list; without one, the sales from
	/// the previous load remain.
	/// </summary>
	private static void ParseSales(Dictionary<string, object> purchaseConfig)
	{
		List<object> sales = purchaseConfig.ContainsKey("Sales") ? purchaseConfig["Sales"] as List<object> : null;

		if (sales == null)
		{
			return;
		}

		SaleManager.Instance.ResetSales();

		foreach (object sale in sales)
		{
			Dictionary<string, object> properties = sale as Dictionary<string, object>;

			if (properties == null)
			{
				continue;
			}

			// Name, PercentExtraCredits, Duration and CoolDown are read through the indexer, so an
			// entry missing any of them throws and aborts the rest of the populate.
			string name = properties["Name"] as string;
			int priority = properties.ContainsKey("Priority") ? Convert.ToInt32(properties["Priority"]) : 0;
			float percent = Convert.ToSingle(properties["PercentExtraCredits"]);
			// Durations are given in fractional hours and split into whole hours, minutes and
			// seconds. For example, 0.125 gives 0 h, 7.5 min (truncated to 7) and 0.5 × 60 = 30 s.
			double duration = Convert.ToDouble(properties["Duration"]);
			int durationHours = (int) duration;
			double durationMinutes = (duration - durationHours) * 60;
			double durationSeconds = (durationMinutes - (int) durationMinutes) * 60;
			double cooldown = Convert.ToDouble(properties["CoolDown"]);
			int cooldownHours = (int) cooldown;
			double cooldownMinutes = (cooldown - cooldownHours) * 60;
			double cooldownSeconds = (cooldownMinutes - (int) cooldownMinutes) * 60;
			// When the key is absent, the lobby dialog cooldown defaults to 0.5 hours, which
			// becomes 0 h 30 m 0 s.
			double lobbyCooldown = properties.ContainsKey("LobbyDialogCoolDown") ? Convert.ToDouble(properties["LobbyDialogCoolDown"]) : 0.5;
			int lobbyCooldownHours = (int) lobbyCooldown;
			double lobbyCooldownMinutes = (lobbyCooldown - lobbyCooldownHours) * 60;
			double lobbyCooldownSeconds = (lobbyCooldownMinutes - (int) lobbyCooldownMinutes) * 60;
			string titleGraphic = properties.ContainsKey("TitleGraphic") ? properties["TitleGraphic"] as string : "sale_text";

			// The flag is true only when the value is a boxed bool true; a string such as "true"
			// makes the cast yield null and falls back to false.
			bool addsToVIP = properties.ContainsKey("AddsToVIP") ? ((properties["AddsToVIP"] as bool?) ?? false) : false;
			List<Condition> conditions = properties.ContainsKey("Conditions") ? Condition.ParseConditions(properties["Conditions"] as List<object>) : new List<Condition>();
			bool skipToBuyPage = properties.ContainsKey("SkipToBuyPage") ? ((properties["SkipToBuyPage"] as bool?) ?? false) : false;

			SaleManager.Instance.AddSale(new Sale(name, titleGraphic, priority, percent, conditions,
					new TimeSpan(durationHours, (int) durationMinutes, (int) durationSeconds),
					new TimeSpan(cooldownHours, (int) cooldownMinutes, (int) cooldownSeconds),
					new TimeSpan(lobbyCooldownHours, (int) lobbyCooldownMinutes, (int) lobbyCooldownSeconds),
					addsToVIP, skipToBuyPage));
		}
	}

	private void ParseSpecialOffers(Dictionary<string, object> purchaseConfig)
	{
		List<object> specialOffers = purchaseConfig.ContainsKey("SpecialOffers") ? purchaseConfig["SpecialOffers"] as List<object> : null;

		if (specialOffers == null)
		{
			return;
		}

		SpecialOfferManager.Instance.ResetOffers();

		foreach (object offer in specialOffers)
		{
			Dictionary<string, object> properties = offer as Dictionary<string, object>;

			// Unlike sales, offers without Name or PercentExtraCredits are skipped rather than
			// throwing.
			if (properties == null || !properties.ContainsKey("Name") || !properties.ContainsKey("PercentExtraCredits"))
			{
				continue;
			}

			string name = properties["Name"] as string;
			float percent = Convert.ToSingle(properties["PercentExtraCredits"]);
			// CoolDown is in fractional hours and is split the same way as in ParseSales, while
			// Duration is taken as a whole integer.
			double cooldown = properties.ContainsKey("CoolDown") ? Convert.ToDouble(properties["CoolDown"]) : 0.0;
			int version = properties.ContainsKey("OfferVersion") ? Convert.ToInt32(properties["OfferVersion"]) : 0;
			int duration = properties.ContainsKey("Duration") ? Convert.ToInt32(properties["Duration"]) : 0;
			int cooldownHours = (int) cooldown;
			double cooldownMinutes = (cooldown - cooldownHours) * 60;
			double cooldownSeconds = (cooldownMinutes - (int) cooldownMinutes) * 60;
			string image = properties.ContainsKey("ImageURL") ? properties["ImageURL"] as string : null;
			string popup = properties.ContainsKey("PrefabOverride") ? properties["PrefabOverride"] as string : null;
			string oldPriceFormat = properties.ContainsKey("OldPriceFormat") ? properties["OldPriceFormat"] as string : null;
			string newPriceFormat = properties.ContainsKey("NewPriceFormat") ? properties["NewPriceFormat"] as string : null;

			List<Condition> conditions = properties.ContainsKey("Conditions") ? Condition.ParseConditions(properties["Conditions"] as List<object>) : new List<Condition>();
			// Convert.ToBoolean also accepts the strings "true" and "false" here, unlike the bool?
			// casts used for sales.
			bool shouldIgnoreVIPLogic = properties.ContainsKey("IgnoreVIPLogic") && Convert.ToBoolean(properties["IgnoreVIPLogic"]);
			Trigger trigger = Trigger.ParseTrigger(properties["Trigger"]);
			string packageName = properties["Package"] as string;

			// A package name is accepted when it contains "auto_" (case-insensitive) or names a
			// package loaded by ParsePackages; other offers are logged and skipped.
			if (string.IsNullOrEmpty(packageName)
			    || (!packageName.ToLower().Contains("auto_") && PlatformConstants.PurchaseManager.GetPackageByName(packageName) == null))
			{
				Debug.LogError("Invalid package name specified for special offer: " + packageName);
				continue;
			}

			SpecialOfferManager.Instance.AddOffer(new SpecialOffer(name, image, percent, conditions, trigger, packageName, popup, oldPriceFormat, newPriceFormat, shouldIgnoreVIPLogic,
					new TimeSpan(cooldownHours, (int) cooldownMinutes, (int) cooldownSeconds), duration, version));
		}
	}

	private void ParseGameEvents(Dictionary<string, object> gameConfig)
	{
		List<object> events = gameConfig.ContainsKey("Events") ? gameConfig["Events"] as List<object> : null;

		if (events == null)
		{
			return;
		}

		GameEventManager.Instance.ResetEvents();

		foreach (object gameEvent in events)
		{
			Dictionary<string, object> properties = gameEvent as Dictionary<string, object>;
			string name = properties["Name"] as string;
			string banner = properties["ImageURL"] as string;
			string colorString = properties["FontColor"] as string;
			// Starts as all bits set, so a string that cannot be parsed as hex leaves the font
			// colour opaque white.
			uint color = uint.MaxValue;

			try
			{
				color = Convert.ToUInt32(colorString, 16);
			}
			catch
			{
			}

			// Reads the value as RRGGBBAA. For example, "FF8000FF" gives r = 1, g = 128/255 ≈
			// 0.502, b = 0 and a = 1.
			Color fontColor = new Color(((color >> 24) & 255) / 255.0f, ((color >> 16) & 255) / 255.0f, ((color >> 8) & 255) / 255.0f, (color & 255) / 255.0f);

			string comingSoon = properties["ComingSoon"] as string;
			string startNotifTitle = properties["StartNotifTitle"] as string;
			string startNotifSubtitle = properties["StartNotifSubtitle"] as string;

			List<Condition> conditions = properties.ContainsKey("Conditions") ? Condition.ParseConditions(properties["Conditions"] as List<object>) : new List<Condition>();
			List<Modifier> modifiers = properties.ContainsKey("Modifiers") ? Modifier.ParseModifiers(properties["Modifiers"] as List<object>) : new List<Modifier>();

			GameEventManager.Instance.Events.Add(new GameEvent(name, banner, fontColor, comingSoon, startNotifTitle, startNotifSubtitle, conditions, modifiers));
		}
	}

	private void ParseStartingResources(Dictionary<string, object> gameConfig)
	{
		List<object> startingResources = gameConfig["StartingResources"] as List<object>;
		
		UserManager.Instance.SetStartingResources(startingResources);
	}
	
	private void ParseChallenges(Dictionary<string, object> gameConfig)
	{
		List<object> challenges = gameConfig["Challenges"] as List<object>;
		ChallengeManager.Instance.SetChallenges(Challenge.ParseChallenges(challenges), true);
	}
	
	private void ParsePiggyBanks(Dictionary<string, object> gameConfig)
	{
		List<object> piggyBanks = gameConfig["PiggyBanks"] as List<object>;
		
		PiggyBankManager.Instance.ResetPiggyBanks();
		PiggyBankManager.Instance.PiggyBanks.AddRange(PiggyBank.ParsePiggyBanks(piggyBanks));
	}

	private void ParseNotifications(Dictionary<string, object> gameConfig)
	{
		List<object> notifications = gameConfig["Notifications"] as List<object>;

		IncentiveManager.Instance.NotificationConfigs = NotificationConfig.ParseNotificationConfigs(notifications);
	}

	private void ParseCampaign(Dictionary<string, object> gameConfig)
	{
		Dictionary<string, object> campaign = gameConfig["Campaign"] as Dictionary<string, object>;

		StageManager.Instance.SetStages(Stage.ParseStages(campaign["Stages"] as List<object>));
	}

	/// <summary>
	/// Rebuilds the currency rounding table and the package table from scratch on every populate,
	/// then has the purchase manager initialise its packages from them.
	/// </summary>
	private void ParsePackages(Dictionary<string, object> purchaseConfig)
	{
		// Both tables are cleared first so that re-adding the same keys on a later populate starts
		// from an empty state.
		PurchaseUtils.CurrencyRoundingData.Clear();
		PurchaseUtils.PackageDataObjects.Clear();
		List<object> secondaryCurrencies = purchaseConfig.ContainsKey("AdditionalCurrencies")
			? purchaseConfig["AdditionalCurrencies"] as List<object>
				: new List<object>();
		
		PurchaseUtils.RoundingData defaultRounding = new PurchaseUtils.RoundingData(
				Convert.ToSingle(purchaseConfig["BaseCreditsPerDollar"]), 
				Convert.ToSingle(purchaseConfig["RoundCreditsFactor"]));
		
		// "Credits" always uses BaseCreditsPerDollar and RoundCreditsFactor, and both keys must be
		// present.
		PurchaseUtils.CurrencyRoundingData.Add("Credits", defaultRounding);
		
		foreach (object currencyName in secondaryCurrencies)
		{
			string currency = currencyName as string;
			
			if (currency == null)
			{
				continue;
			}
			
			// Each additional currency looks up keys built from its name. For "Gems" these are
			// "BaseGemsPerDollar" and "RoundGemsFactor", and each missing key falls back to the
			// credits value.
			float factor = purchaseConfig.ContainsKey("Base" + currency + "PerDollar") ? 
					Convert.ToSingle(purchaseConfig["Base" + currency + "PerDollar"]) : defaultRounding.BaseCreditsPerDollar;
			float round = purchaseConfig.ContainsKey("Round" + currency + "Factor") ? 
					Convert.ToSingle(purchaseConfig["Round" + currency + "Factor"]) : defaultRounding.RoundCreditsFactor;
			
			PurchaseUtils.CurrencyRoundingData.Add(currency, new PurchaseUtils.RoundingData(factor, round));
		}
		
		List<object> packageSet = purchaseConfig["Packages"] as List<object>;
		
		foreach (object item in packageSet)
		{
			Dictionary<string, object> packageDetails = item as Dictionary<string, object>;
			
			if (packageDetails == null)
			{
				continue;
			}
			
			string name = packageDetails["Name"] as string;
			
			// Packages without a string Name are skipped, because the table is keyed by name.
			if (name == null)
			{
				continue;
			}
			
			PurchasePackageDataObject packageData = new PurchasePackageDataObject(packageDetails);
			PurchaseUtils.PackageDataObjects.Add(name, packageData);
		}
		
		PlatformConstants.PurchaseManager.InitPackages();
	}
	
	/// <summary>
	/// When the page key is absent, nothing is registered. When it is present but not a list, an
	/// empty display set is still registered for that page.
	/// </summary>
	private void ParseDisplaySet(Dictionary<string, object> purchaseConfig, string pageName)
	{
		if (purchaseConfig.ContainsKey(pageName))
		{
			List<object> pageConfig = purchaseConfig[pageName] as List<object>;
			List<DisplayPackage> displayPackages = new List<DisplayPackage>();
			
			if (pageConfig != null)
			{
				foreach (object pageItem in pageConfig)
				{
					Dictionary<string,object> item = pageItem as Dictionary<string, object>;
					string name = item["Name"] as string;
					int priority = item.ContainsKey("Priority") ? Convert.ToInt32(item["Priority"]) : 0;
					
					List<Condition> conditions = item.ContainsKey("Conditions") ? Condition.ParseConditions(item["Conditions"] as List<object>) : new List<Condition>();
					
					displayPackages.Add(new DisplayPackage(name, priority, conditions));
				}
			}
			
			PlatformConstants.PurchaseManager.AddPageDisplaySet(pageName, new PackageDisplaySet(displayPackages));
		}
	}
	
	/// <summary>
	/// Must follow PopulateConfigData, since it rebuilds the user's experiment values from
	/// ExperimentOverrides. Later steps overwrite earlier variant choices, so the order of the
	/// blocks below decides which experiment wins.
	/// </summary>
	public void UpdateGameFromConfig()
	{
		//Re-Calculate any experiments
		UserManager.Instance.Experiments = new Dictionary<string, Experiment>();
		UserManager.Instance.SetExperimentValues(ExperimentOverrides);

		GameConfig.Instance.SetExperimentValues(new Dictionary<string, int> {
			{"E3", UserManager.Instance.GetExperiment("E3")},
			{"ProgressiveEconomy", UserManager.Instance.GetExperiment("ProgressiveEconomy")},
			{"Bets", UserManager.Instance.GetExperiment("Bets")}
		});

		int jpf = UserManager.Instance.GetExperiment("JPF");
		// An experiment value of 0 leaves the current variants unchanged; any other value selects
		// that variant in all five tables together.
		if (jpf != 0)
		{
			GameConfig.Instance.LevelVariants.SetVariant(jpf);
			GameConfig.Instance.MachineLevelVariants.SetVariant(jpf);
			GameConfig.Instance.MachineBetVariants.SetVariant(jpf);
			GameConfig.Instance.WheelRewardPayoutVariants.SetVariant(jpf);
			GameConfig.Instance.WheelFTUEVariants.SetVariant(jpf);
		}

		int achievementBalanceVersion = UserManager.Instance.GetExperiment("HRAchievementBalance");
		if (achievementBalanceVersion != 0)
		{
			GameConfig.Instance.AchievementVariants.SetVariant(achievementBalanceVersion);
			GameConfig.Instance.AchievementGroupRewardVariants.SetVariant(achievementBalanceVersion);
		}
		
		Util.SetBundleExperiments(UserManager.Instance.User.LastBundleConfig);

		if (UserManager.Instance.HasExperiment("Levels"))
		{
			// Runs after the JPF block, so a Levels experiment overrides the level variant that
			// JPF chose.
			GameConfig.Instance.LevelVariants.SetVariant(UserManager.Instance.GetExperiment("Levels"));
		}
		
		if (UserManager.Instance.HasExperiment("WheelRewardPayouts"))
		{
			GameConfig.Instance.WheelRewardPayoutVariants.SetVariant(UserManager.Instance.GetExperiment("WheelRewardPayouts"));
		}
		
		if (UserManager.Instance.HasExperiment("GameConfig"))
		{
			GameConfig.Instance.ManagedGameConfigVariants.SetVariant(UserManager.Instance.GetExperiment("GameConfig"));
		}
		
		if (UserManager.Instance.HasExperiment("HypeTest"))
		{
			// Runs after the GameConfig experiment, so HypeTest wins when a user has both.
			GameConfig.Instance.ManagedGameConfigVariants.SetVariant(UserManager.Instance.GetExperiment("HypeTest"));
		}

		// A multiplier of zero or less is reset to 1 before the level is recalculated.
		if (UserManager.Instance.User.BetMultiplier <= 0)
		{
			UserManager.Instance.User.BetMultiplier = 1;
		}

		if (UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off)
		{
			// While the DD economy status is anything but Off, variant 1 is forced last and
			// overrides the level and machine bet variants chosen above.
			int variant = 1;
			GameConfig.Instance.LevelVariants.SetVariant(variant);
			GameConfig.Instance.MachineBetVariants.SetVariant(variant);
			GameConfig.Instance.VIPPointVariants.SetVariant(variant);

			if (UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off)
			{
				GameConfig.Instance.ProgressiveJackpotConfigVariants.SetVariant(variant);
			}
		}

		// Runs after every variant choice, so the level is recalculated against the final tables.
		UserManager.Instance.User.UpdateLevel();
	}
}
