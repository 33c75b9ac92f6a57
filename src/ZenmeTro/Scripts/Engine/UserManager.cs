/*
 * Holds one player's profile for the whole session as a lazily created singleton. It loads that
 * profile through the first configured persistence store, or creates a new one. It then layers
 * session behaviour on top: symbol upgrades, purchase counters, per-user experiment variants,
 * default bets, VIP tier transitions, Facebook rewards and friends, and support diagnostics.
 * Initialize must finish before members that read User are used; UserLoaded turns true only at its
 * end. Most methods change User in memory, and changes reach storage only when Save writes to
 * every registered persistence store.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Engine;
using UnityEngine;
using MiniJSON;
using Facebook.Unity;
using Parse;

public class UserManager {
    /// <summary>
    /// Prefix for resource keys that count purchases. A tracked package named X keeps its counter
    /// in the user resource with this prefix followed by X.
    /// </summary>
    private const string TrackedPurchasePrefix = "TrackedPurchase_";

    /// <summary>
    /// Static and replaced as a whole array whenever a store is added, so readers always see a
    /// complete list. Initialize loads only from index 0, while Save writes to every entry.
    /// </summary>
    public static IPersistence[] Persistence;
    public static String FAN_PAGE_ID = "YOUR_FAN_PAGE_ID";

    /// <summary>
    /// Backing field for Instance. It stays null until the constructor finishes without throwing,
    /// so a failed construction is attempted again on the next access.
    /// </summary>
    private static UserManager instance;
    /// <summary>
    /// Private constructor default construct for a user to build utilizing the persistence store. Upon completing activity, use Save() to store the user.
    /// </summary>
    private UserManager() {
        // The lists are created before the persistence check. If that check throws, the half-built
        // object is discarded and Instance is never assigned.
        MachinesPlayedThisSession = new List<string>();
        Persistence = PlatformConstants.Persistence;
        LastLobbyStatus = new Dictionary<string, bool>();

        // An empty or null persistence array would make Initialize fail at Persistence[0], so
        // construction stops here instead.
        if(Persistence == null || Persistence.Length == 0) {
            throw new System.InvalidOperationException("UserManager.Persistence not set to a valid IPersistence implementation. Try LocalFilePersistence.");
        }
    }

    public event Action<String> OnRewardLink;
    public event Action OnFBFriendsUpdated;
    
    public bool LoadFailed;
    public Dictionary<String, Engine.Experiment> Experiments = new Dictionary<String, Engine.Experiment>();
    public bool FacebookReady;
    public bool CrossVersionChallengesLoaded;
    public bool SeenPromoDialogInSession;
    
    /// <summary>
    /// NaN means there is no override. GetExpMultiplier tests with IsNaN, because NaN never
    /// compares equal to anything, itself included.
    /// </summary>
    public double ExpMultiplierOverride = double.NaN;

    /// <summary>
    /// Starts null and is filled lazily by InitTrackedPurchases from the loaded user's resources,
    /// so it must not be touched before User exists.
    /// </summary>
    private HashSet<System.String> TrackedPurchasePackages;
    /// <summary>
    /// Filled from remote config by SetStartingResources. Each value is applied to a new user's
    /// resources.
    /// </summary>
    private Dictionary<String, double> StartingResources = new Dictionary<String, double>();

    /// <summary>
    /// Drained one action per call by CheckAndRunDelayedActions. Adding and removing both lock on
    /// the queue itself.
    /// </summary>
    private Queue<Action> DelayedActions = new Queue<Action>();

	/// <summary>
	/// -1 means no tier has been computed yet. Initialize sets it, and UpdateVIPData compares
	/// against it to notice tier changes.
	/// </summary>
	private int LastVipTier = -1;

    /// <summary>
    /// The listener volume saved when MuteAll zeroes the audio, restored when it is turned off
    /// again.
    /// </summary>
    private float currentVolume = 1.0f;
    
    /// <summary>
    /// Set by NewUser so that starting resources arriving later from remote config are still
    /// applied to the fresh user, then cleared by SetStartingResources.
    /// </summary>
    private bool SetNewUserResources = false;
    #region "Properties"

    /// <summary>
    /// Invoked once from the Facebook init callback and then set to null, so handlers added after
    /// initialization never run.
    /// </summary>
    public Action OnFBInitialized;

    public User User { get; set; }
    public bool UpdatedThisSession { get; set; }
    public List<String> MachinesPlayedThisSession { get; set; }
    public RemoteSeedConfig SeedConfig { get; set; }
    public String LastMachineSpunInSession { get; set; }
    /// <summary>
    /// Becomes true only as the last step of Initialize, after migration and volume setup have run.
    /// </summary>
    public bool UserLoaded { get; private set; }
    /// <summary>
    /// Credits captured at the moment the profile finished loading, before any play in this
    /// session.
    /// </summary>
    public double SessionStartingCredits { get; set; }
    public Dictionary<string, bool> LastLobbyStatus { get; set; }

    /// <summary>
    /// The symbol's level is stored as a resource named machine name plus symbol name, and the cost
    /// of the next step is indexed by that level. With three costs, levels 0 and 1 pass the length
    /// test and level 2 does not. When purchaseAttempt is true and the check fails, an analytics
    /// event records the wallet and the cost, or -1 when no cost applies.
    /// </summary>
    public bool CanUpgradeSymbol(Symbol symbol, SlotConfig config, bool purchaseAttempt = false)
    {
        var level = (int)instance.User.GetResource(config.Name + symbol.Name).Count;
        var symbolUpgradeCosts = config.SymbolUpgradeCosts;

        // Both the length condition and the token balance must hold. Levels at the end of the cost
        // list fail here whatever the balance.
        if (level + 1 < symbolUpgradeCosts.Count && 
            instance.User.GetResource("UpgradeTokens").Count >= symbolUpgradeCosts[level])
        {
            return true;
        }
        else
        {
            if (purchaseAttempt)
            {
                var attempt = -1;
                // The attempted amount is reported only when a cost exists for this level.
                // Otherwise it stays -1 so analytics can tell a maxed level from a short wallet.
                if (level + 1 < symbolUpgradeCosts.Count)
                {
                    attempt = symbolUpgradeCosts[level];
                }

                StatsManager.Instance.LogEvent("outOfUpgradeTokens",
                    new Dictionary<string, object>() {
                        {"current_wallet", instance.User.GetResource("UpgradeTokens").Count},
                        {"attempted_spend_amount", attempt}
                    });
            }

            return false;
        }
    }

    public void UpgradeSymbol(Symbol symbol, SlotConfig config, String source)
    {
        // The level is read before the increment, so the cost taken below is the cost of the step
        // just bought, not of the next one.
        var level = (int)instance.User.GetResource(config.Name + symbol.Name).Count;
        var symbolUpgradeCosts = config.SymbolUpgradeCosts;
        
        // If the check fails nothing changes and no event is logged. The purchase-attempt logging
        // belongs only to callers that pass true to CanUpgradeSymbol themselves.
        if (CanUpgradeSymbol(symbol,config))
        {
            Instance.User.GetResource(config.Name + symbol.Name).Count++;
            instance.User.GetResource("UpgradeTokens").Count -= symbolUpgradeCosts[level];

            // Refreshes the token counter on the machine UI if one is present in the scene.
            // Without it, the displayed balance would stay stale until that UI redraws.
            var hourlyUI = UnityEngine.Object.FindObjectOfType<HourlyMachineSpecificUI>();
            if (hourlyUI != null && hourlyUI.UpgradeResource != null)
            {
                var tMesh = hourlyUI.UpgradeResource;
                tMesh.text = instance.User.GetResource("UpgradeTokens").Count.ToString();
            }
            
            StatsManager.Instance.LogEvent("upgradeSymbol",
                new Dictionary<string, object>() {
                        {"symbol", symbol.Name},
                        {"symbol_level", Instance.User.GetResource(config.Name + symbol.Name).Count},
                        {"upgrade_cost", symbolUpgradeCosts[level]},
                        {"upgrade_tokens", instance.User.GetResource("UpgradeTokens").Count},
                        {"dialog", source}}, false, 0L, true);
        }
    }

    /// <summary>
    /// Upgraded art follows the naming pattern base asset, underscore, level, for example the base
    /// asset name plus "_2" at level 2. Level 0 keeps the base name.
    /// </summary>
    public void SetUpgradedSymbolAsset(Symbol symbol, tk2dBaseSprite symbolPic, tk2dSpriteCollectionData artset, String machineName)
    {
        var assetName = symbol.ArtAsset;

        if(Instance.User.GetResource(machineName + symbol.Name).Count > 0)
            assetName += "_" + Instance.User.GetResource(machineName + symbol.Name).Count;

        // A lookup result of 0 is treated as not found, and the base art is used. Art for sprite
        // id 0 can therefore never be chosen as an upgraded asset.
        if (artset.GetSpriteIdByName(assetName) != 0)
        {
            symbolPic.SetSprite(artset, assetName);
        }
        else
        {
            symbolPic.SetSprite(artset, symbol.ArtAsset);
        }
    }
    
    /// <summary>
    /// After a purchase, the bought package's counter is set back to 0. Every other tracked counter
    /// gets a resource of count 1 through UpdateResource. A package never registered changes only
    /// the others.
    /// </summary>
    public void UpdateTrackedPurchasePackages(string packagePurchased)
    {
        if (TrackedPurchasePackages == null)
        {
            InitTrackedPurchases();
        }

        var packagePurchasedKey = TrackedPurchasePrefix + packagePurchased;
        // The loop walks the tracked key set, not User.Resources, so setting or updating resources
        // inside it does not disturb the enumeration.
        foreach(var trackedPackageKey in TrackedPurchasePackages)
        {
            if (trackedPackageKey == packagePurchasedKey)
            {
                User.SetResource(packagePurchasedKey, 0);
            }
            else
            {
                User.UpdateResource(new Resource
                {
                    Name = trackedPackageKey,
                    Count = 1
                });
            }
        }
    }

    /// <summary>
    /// Registering twice has no effect. The first registration creates the counter at 0 and adds
    /// the key to the set.
    /// </summary>
    public void RegisterTrackedPurchase(string packageName)
    {
        if (TrackedPurchasePackages == null)
        {
            InitTrackedPurchases();
        }

        var fullKey = TrackedPurchasePrefix + packageName;

        if (!TrackedPurchasePackages.Contains(fullKey))
        {
            User.SetResource(fullKey, 0);
            TrackedPurchasePackages.Add(fullKey);
        }
    }

    /// <summary>
    /// Reading an unknown package registers it, with the same steps as RegisterTrackedPurchase, so
    /// the first read of any package returns 0.
    /// </summary>
    public int PurchasesSincePurchase(string packageName)
    {
        if (TrackedPurchasePackages == null)
        {
            InitTrackedPurchases();
        }

        var fullKey = TrackedPurchasePrefix + packageName;

        if (!TrackedPurchasePackages.Contains(fullKey))
        {
            User.SetResource(fullKey, 0);
            TrackedPurchasePackages.Add(fullKey);
        }

        return (int)User.GetResource(fullKey).Count;
    }

    /// <summary>
    /// Rebuilds the key set from the saved resources. Any key that contains the prefix anywhere in
    /// its name counts as tracked.
    /// </summary>
    private void InitTrackedPurchases()
    {
        TrackedPurchasePackages = new HashSet<string>();

        foreach (var resource in User.Resources)
        {
            if (resource.Key.Contains(TrackedPurchasePrefix))
            {
                TrackedPurchasePackages.Add(resource.Key);
            }
        }
    }
    #endregion

    /// <summary>
    /// Pull the user data from the defined persistence storage.
    /// </summary>
    /// <returns>Enumerator to continue the coroutine.</returns>
    public IEnumerator Initialize() {

        // Facebook setup is skipped entirely when no app id is configured. Loading the user does
        // not depend on it.
        if(!string.IsNullOrEmpty(PlatformConstants.FACEBOOK_APP_ID)) {
            bool waitingForFBAuth = true;
            // The completion callback releases the wait loop below. ActivateApp is queued rather
            // than called, and runs on a later CheckAndRunDelayedActions call.
            FB.Init(PlatformConstants.FACEBOOK_APP_ID, true, true, true, true, true, null, null, () => 
            {
                waitingForFBAuth = false;

                if (OnFBInitialized != null)
                {
                    OnFBInitialized();
                    OnFBInitialized = null;
                }

                AddDelayedAction(FB.ActivateApp);
            });

            while(waitingForFBAuth) {
                yield return null;
            }
        }

        bool gotUser = false;
        // Only the first persistence store is asked for the user. The coroutine yields a frame at
        // a time until its callback has run, which may happen with a null user.
        Persistence[0].LoadUser((user) => {
            User = user;
            gotUser = true;		
		});
		
        while(!gotUser) {
            yield return null;
        }

        // Load a user if one has not yet been found in persistence.
        if(User == null) {
            // A null result means no saved profile exists, so a fresh user with starting credits
            // and incentives is created.
            NewUser();
        }

		// Runs for loaded and new users alike; NewUser also calls it.
		EnsureSetup(User);

        // A null stored version means a first run. It records the version but leaves
        // UpdatedThisSession false, so only a real version change counts as an update.
        if(User.CurrentVersion == null || User.CurrentVersion != PlatformConstants.GAME_VERSION) {
            if (User.CurrentVersion != null) {
                UpdatedThisSession = true;
            }
            
            User.CurrentVersion = PlatformConstants.GAME_VERSION;
            // Unity's cached downloads are cleared whenever the stored game version differs from
            // the running one.
            Caching.CleanCache();
        }

		IncentiveManager.Instance.Init(User);
        // Seeds the VIP tier baseline so that UpdateVIPData does not treat the first tier
        // calculation of the session as a level-up.
        LastVipTier = VIPUserEx.CalculateVIPTier(User);
        SessionStartingCredits = User.Credits;

        UpdateGameVolume();

        // Runs after the profile is fully set up, because migration overwrites credits, experience
        // and stats on this same User object.
        CheckForHaxeSave(User);

        this.UserLoaded = true;
    }

    /// <summary>
    /// Imports an older User.json save once. The MigratedFromHaxe flag records completion, and a
    /// missing file also sets it. A file that fails to parse, or an exception, leaves the flag
    /// unset, so the import is tried again on the next launch.
    /// </summary>
    private void CheckForHaxeSave(User user)
    {
        // Only the app whose prefix is "trd" has this older save format. Every other app returns
        // at once.
        if(PlatformConstants.APP_PREFIX != "trd")
            return;
        
        if(user.HasFlag("MigratedFromHaxe"))
            return;

		string haxeSaveFile = Application.persistentDataPath + "/User.json";
		if(!File.Exists(haxeSaveFile)) {
			user.SetFlag("MigratedFromHaxe");
			return;
		}

		var json = File.ReadAllText(haxeSaveFile);
		var root = Json.Deserialize(json) as Dictionary<string, object>;
		// Returns without setting the flag, so a file that cannot be read as a JSON object is
		// tried again every launch.
		if(root == null) {
			Debug.LogError("Cannot deserialize Haxe user Json");
			return;
		}

		// Missing "id", "resources" or "credits" keys throw KeyNotFoundException and land in the
		// catch. Fields assigned before the failure keep their new values.
		try
		{
			var resources = root["resources"] as Dictionary<string, object>;
			if(resources == null) return;

			// Experience is set before UpdateLevel so that the level is derived from it.
			// HighestGrantedLevel then follows the derived level.
			user.UserID = root["id"] as String;
			user.Credits = Convert.ToDouble(resources["credits"]);
			user.SetResource("VIPPoints", Convert.ToDouble(resources["VIPPoints"]));
			user.Exp = Convert.ToDouble(resources["exp"]);
			user.UpdateLevel();
            user.HighestGrantedLevel =  user.Level.LevelNum;

			var ints = root["ints"] as Dictionary<string, object>;
			if(ints != null && ints.ContainsKey("ConsecutiveDailyBonus")) {
				user.SetResource("ConsecutiveDailyBonus", Convert.ToDouble(ints["ConsecutiveDailyBonus"]));
			}

			var stats = user.Stats;

			var flags = root.ContainsKey("flags") ? root["flags"] as Dictionary<string, object> : null;
			if(flags != null) {
				// A flag missing from the file counts as false, so payer and Facebook status are
				// overwritten whenever a flags object exists.
				stats.PayerStatus = flags.ContainsKey("isPayer") && Convert.ToBoolean(flags["isPayer"]);
				user.IsFBUser = flags.ContainsKey("isFacebookUser") && Convert.ToBoolean(flags["isFacebookUser"]);
			}

			var timestamps = root.ContainsKey("timestamps") ? root["timestamps"] as Dictionary<string, object> : null; 
			if(timestamps != null) {
				if(timestamps.ContainsKey("installTime")) {
					// Install, last-played and last-purchase times are read as UTC, while the two
					// bonus timers below are read as local time.
					stats.InstallDate = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["installTime"]), DateTimeKind.Utc);
				}
				if(timestamps.ContainsKey("lastPlayed")) {
					stats.LastPlayed = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["lastPlayed"]), DateTimeKind.Utc);
				}
				if(timestamps.ContainsKey("lastPurchased")) {
					stats.LastPurchase = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["lastPurchased"]), DateTimeKind.Utc);
				}
				if(timestamps.ContainsKey("hourlyBonus")) {
					user.LastCollection = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["hourlyBonus"]), DateTimeKind.Local);
				}
				if(timestamps.ContainsKey("dailyConsecutiveBonus")) {
					// Removes the older collect-date key so that only the local-time daily bonus
					// date from the save remains.
					if(user.Dates.ContainsKey("ConsecutiveDailyBonusCollect")) {
						user.Dates.Remove("ConsecutiveDailyBonusCollect");
					}
					user.SetDate("ConsecutiveDailyBonusLocal", Util.FromUnixTimestamp(Convert.ToDouble(timestamps["dailyConsecutiveBonus"]), DateTimeKind.Local));
				}
			}

			// The flag and the immediate save are reached only after every field has been copied.
			user.SetFlag("MigratedFromHaxe");
			Save(true);
		}
		catch(Exception e)
		{
			Debug.LogError(e.Message);
		}	
    }

    /// <summary>
    /// Adds a Parse-backed store to Persistence, but only for a Facebook user whose Parse profile
    /// loads. The loaded profile is only checked for null, never assigned to User. Each successful
    /// run appends a new store, since no duplicate check is made here.
    /// </summary>
    public IEnumerator TryFacebookPersistenceSync() {
        if(!FB.IsInitialized) {
            yield break;
        }
        if(User == null || !User.IsFBUser) {
            yield break;
        }

        // Login is attempted once if needed. If the user declines or login fails, the coroutine
        // ends without changing persistence.
        if(!FB.IsLoggedIn) {
            bool loggingIn = true;
            FB.LogInWithReadPermissions(new string[] {"user_friends", "email"}, r => {
                loggingIn = false;
            });
            while(loggingIn) {
                yield return null;
            }
            if(!FB.IsLoggedIn) {
                yield break;
            }
        }
		
        var parse = new FBParseSyncPersistence();
        bool loadingUser = true;

        User parseUser = null;
        parse.LoadUser(u => {
            loadingUser = false;
            parseUser = u;
        });

        while(loadingUser) {
            yield return null;
        }

        if(parseUser == null) {
            yield break;
        }

        // The whole array is replaced instead of being changed in place, matching AddPersistence.
        var waysToSave = Persistence.ToList();
        waysToSave.Add(parse);
        Persistence = waysToSave.ToArray();
    }
    
    /// <summary>
    /// Locks on the queue itself, the same object CheckAndRunDelayedActions locks.
    /// </summary>
    public void AddDelayedAction(Action action) {
        lock(DelayedActions) {
            DelayedActions.Enqueue(action);
        }
    }
    /// <summary>
    /// Runs at most one queued action per call, so callers drain the queue by calling repeatedly,
    /// for example once per frame. The action runs while the lock is held.
    /// </summary>
    public void CheckAndRunDelayedActions() {
        if(DelayedActions != null && DelayedActions.Count > 0) {
            lock(DelayedActions) {
                DelayedActions.Dequeue()();
            }
        }
    }

    /// <summary>
    /// Builds a throwaway experiment with an empty HashMethod, so the ModBytes path below is used.
    /// </summary>
    public int CalculateVariant(string experimentName, int variants, string salt = "") {
        var e = new Experiment{
            Name = experimentName,
            Value = variants,
            Salt = salt
        };
        return CalculateVariant(e, User.UserID);
    }

    /// <summary>
    /// The variant is deterministic: the same user id, experiment name and salt always give the
    /// same index in [0, Value). The salt lets one experiment name be reshuffled.
    /// </summary>
    public static int CalculateVariant(Experiment experiment, string userId) {
        // VARIANTS are 0 Index.. Eg 2 Variants is either 0 or 1.. NOT 1 or 2  
        string variantId;

        if(string.IsNullOrEmpty(experiment.Salt)) {
            variantId = userId + experiment.Name;
        } else {
            variantId = userId + experiment.Name + experiment.Salt;
        }

        // CUSTOM HASHING..
        if(string.IsNullOrEmpty(experiment.HashMethod)) {
            // Default path: the result is the string hash's bytes reduced modulo the variant
            // count.
            var bytes = Util.HashString(variantId);
            var variant = Util.ModBytes(bytes, (uint)experiment.Value);
            return (int)variant;
        }
        else 
        {
            // Alternative path: the first four hash bytes form a signed int, which is made
            // non-negative and used to seed System.Random. Next(Value) then gives a variant in [0,
            // Value).
            var hashCode = BitConverter.ToInt32(Util.HashString(variantId), 0);
            if(hashCode < 0) {
                hashCode = -hashCode;
            }
            
            var r = new System.Random(hashCode);
            var variant = r.Next(experiment.Value);   
            return variant;
        }
    }

    /// <summary>
    /// Strict granting applies only to users who have had a failed purchase, and only when the
    /// StrictPurchaseGranting variant is 1.
    /// </summary>
    public bool StrictPurchaseGranting() {
        var hasPurchasedExperiment = GetExperiment("StrictPurchaseGranting");
        return User.HasFlag("HasEverFailedPurchase") && hasPurchasedExperiment == 1;
    }
    

    /// <summary>
    /// A permanent flag with no way to clear it here, so StrictPurchaseGranting stays armed for
    /// this user.
    /// </summary>
    public void MarkInvalidPurchase() {
        User.SetFlag("HasEverFailedPurchase");
    }

    //sets the appropriate Experiment values based on the values returned from the server
    public void SetExperimentValues(List<Experiment> overrides) {
        // A saved ExperimentOverride_ resource always wins. Otherwise a "Split" experiment becomes
        // a fixed per-user variant. For example, a Split with Value 3 is stored as a NotSplit
        // holding 0, 1 or 2. Other types are stored as received.
        foreach(var e in overrides) {
            var eModif = e;
            var key = "ExperimentOverride_" + eModif.Name;
            

            // The ternary inside repeats the override check because this block is entered either
            // way: for an override, or for a Split without one.
            if(User.Resources.ContainsKey(key) || e.Type == "Split") {
                    eModif = new Experiment {
                    Name = e.Name,
                    Type = "NotSplit",
                    Value = User.Resources.ContainsKey(key) ? (int)User.GetResource(key).Count : CalculateVariant(e, User.UserID)
                };
            }
            // Replaces any earlier entry with the same name, so a later server list overwrites the
            // earlier one.
            Experiments[e.Name] = eModif;
        }
    }

    /// <summary>
    /// Changes the live experiment and stores the choice as a resource. SetExperimentValues will
    /// then keep it over server values in later sessions.
    /// </summary>
    public void SetExperimentOverrideAdmin(string key, int variant){
        var exp = Experiments.ContainsKey(key) ? Experiments[key] : null;
        if(exp == null){
            Experiments[key] = new Experiment(){
                Name = key,
                Type = "NotSplit",
                Value = variant
            };
        } else {
            exp.Value = variant;
            exp.Type = "NotSplit";
        }
        User.SetResource("ExperimentOverride_"+key, variant);
    }

    /// <summary>
    /// Missing experiments read as 0, so variant 0 acts as the default for callers such as
    /// GetDDEconStatus.
    /// </summary>
    public int GetExperiment(String key) {
        if(Experiments == null || !Experiments.ContainsKey(key))
            return 0;
     
        var e = Experiments[key];
        var val = e.Value;
        return val;
    }

    public bool HasExperiment(String key) {
        if(Experiments == null || !Experiments.ContainsKey(key))
            return false;
        
        return true;
    }

    /// <summary>
    /// The output starts with the user id's hash code, then lists every experiment's value under
    /// Final and again under Overrides. Both lists read the same Value.
    /// </summary>
    public String BuildExperimentText() {
        var exps = Experiments.Keys.ToList();
        var buildString = "---Overrides---";
        var buildStringVariant = "---ID Variant---";
        var buildStringFinal = "---Final---";
        foreach(var key in exps) {
            var ex = Experiments[key];
            buildString += string.Format("\r\n{0} : {1}", ex.Name, ex.Value);
        }
        foreach(var key in exps) {
            buildStringFinal += string.Format("\r\n{0} : {1}", key, GetExperiment(key));
        }
        return User.UserID.GetHashCode() + "\r\n" + buildStringFinal + "\r\n" + buildString + "\r\n" + buildStringVariant;
    }

    public List<String> GetAllExperimentNames() {
        var exps = Experiments.Keys.ToList();
        return exps;
    }

    /// <summary>
    /// Lazy creation with no locking, so this should first be reached from a single thread. If the
    /// constructor throws, later accesses try again.
    /// </summary>
    public static UserManager Instance {
        get {
            if(instance == null) {
                instance = new UserManager();
            }
            return instance;
        }
    }

    public bool HasSeenLevelupSale {get; set;}
	
    public double SetBet(double bet) {
        User.BetAmount = bet;
        return User.BetAmount;
    }

    /// <summary>
    /// Rules, in order: during an active mission, the middle bet (index 2 of 5). Below level 5 with
    /// leveling enabled, the lowest bet. Otherwise, the bet closest to 6% of credits. The bet list
    /// must not be empty.
    /// </summary>
    public double GetDefaultBet(SlotConfig config) {
        var level = Instance.User.Level.LevelNum;
        var betIndex = 0;
        var bets = Util.GetBets(level, config);
        
        // The check is on mission state alone, so it comes before the level rule even for level 1
        // players.
        if(MissionManager.Instance.ActiveMission != null)
            return bets[bets.Count/2].BetAmount;

        var missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
        // If missions disable leveling, low-level players skip this early return and fall through
        // to the credit-based choice.
        if(level < 5) {
            if(missionConfig == null || !missionConfig.DisableLeveling)
                return bets[betIndex].BetAmount;
        }
        betIndex = 0;

        // Example: 10000 credits give a target of 600. With bets 100, 500 and 1000 the differences
        // are 500, 100 and 400, so 500 is chosen. A strict less-than keeps the lower bet on a tie.
        var currentCredits = User.Credits;
        var desiredBet = currentCredits*0.06; //Want to target a Bet that is around 5%, we use 6
        var diff = System.Math.Abs(desiredBet - bets[0].BetAmount);
        for(var i = 0; i < bets.Count; ++i) {
            var newDiff = System.Math.Abs(desiredBet - bets[i].BetAmount);
            if(newDiff < diff) {
                betIndex = i;
                diff = newDiff;
            }
        }
        return bets[betIndex].BetAmount;
    }

    /// <summary>
    /// Nothing is saved before a user exists. Each store gets the same User object, and no
    /// completion callback is passed.
    /// </summary>
    public void Save(bool instant=true) {
        if(this.User == null) {
            return;
        }

        foreach(var p in Persistence) {
            p.SaveUser(User, null);
        }
    }

    /// <summary>
    /// Each config entry must be a dictionary with "Name" and "Value". Values are converted to int,
    /// so fractional amounts are truncated.
    /// </summary>
    public void SetStartingResources(List<object> startingResourcesConfig) {
        foreach (var resource in startingResourcesConfig)
        {
            var r = resource as Dictionary<string, object>;
            StartingResources[r["Name"] as String] = Convert.ToInt32(r["Value"]);
        }

        // If we're issuing a new user, we want to apply these starting resources
        // after loading the remote config: EG Mem Gems
        if(SetNewUserResources)
            AssignStartingResourceValues();

        // Cleared after the first config pass, so later config reloads do not reset an existing
        // user's resources.
        SetNewUserResources = false;
    }

    private void AssignStartingResourceValues()
    {
        foreach (var resource in StartingResources)
        {
            Instance.User.SetResource(resource.Key, resource.Value);    
        }
    }

    /// <summary>
    /// Starting resources are applied now, but may still be empty. SetNewUserResources makes
    /// SetStartingResources apply them again once remote config arrives.
    /// </summary>
    public void NewUser() {
        User = new User {
            Credits = PlatformConstants.StartingCredits
        };

        SetNewUserResources = true;
        AssignStartingResourceValues();

        var config = PlatformConstants.GetConfig<StartingCreditConfig>();
        if(config != null && config.CreditAmount != null) {
            // Range with integers excludes its maximum. With three configured amounts the roll is
            // 0 to 3, each with a one-in-four chance. 0 keeps the default credits, and 1 to 3 pick
            // entries 0 to 2.
            var amountToApply = UnityEngine.Random.Range(0, config.CreditAmount.Count+1); // +1 because exclusive max
            if(amountToApply > 0) {
                User.Credits = config.CreditAmount[amountToApply-1];
            }
        }

        // Setup runs after credits are decided and before incentives are built, since both
        // incentive calls receive the finished user.
        EnsureSetup(User);
        User.SetupNewUser(true);
        IncentiveManager.Instance.Init(User);
        IncentiveManager.Instance.BuildInstallIncentives();
        User.SetFlag("IncentivesCleaned");
    }

    /// <summary>
    /// Uses the RocketAmplitude device id as the identifier passed to the user's own setup.
    /// </summary>
    public static void EnsureSetup(User user) {
        user.EnsureSetup(RocketAmplitude.Instance.getDeviceId());
    }

    /// <summary>
    /// Example: levelNum 5 sets HighestGrantedLevel to 4 and experience to one below the
    /// RequiredExp of Levels[4]. levelNum must be at least 1.
    /// </summary>
    public void SetLevelToBefore(int levelNum) {
        User.HighestGrantedLevel = levelNum - 1;
		User.Exp = GameConfig.Instance.Levels[levelNum - 1].RequiredExp - 1;
    }

    /// <summary>
    /// With no config, the Bonus and FreeSpin resources are zeroed. With a config, its own bet
    /// resource is zeroed unless it is Credits. Credits are never cleared by this method.
    /// </summary>
    public void ResetBonuses(SlotConfig config = null, List<MachineConfig> secondaryConfigs = null) {
        if(config == null) { // Bad Haxe code, this means reset them all
            User.GetResource("Bonus").Count = 0;
            User.GetResource("FreeSpin").Count = 0;
        } else if(config.BetResource != "Credits") {
            User.GetResource(config.BetResource).Count = 0;
        }
        
        // Secondary configs are cleared in addition to the primary rule above, again sparing
        // Credits.
        if(secondaryConfigs != null) {
            foreach(var c in secondaryConfigs) {
                if(c.BetResource != "Credits") {
                    User.SetResource(c.BetResource, 0);
                }
            }
        }
    }

    /// <summary>
    /// Not a hash: the result is the Base64 form of a readable "key:value----" string. Support can
    /// decode it back into device, build, payment and resource details.
    /// </summary>
    public String GenerateDataHash(PurchaseFailedPayload paymentData) {
        //COMBINE USER INFO INTO A STRING
        var combinedInfo = string.Empty;

        // Payment fields appear only for purchase problems. The matching-email path passes null.
        if(paymentData != null)
        {
            combinedInfo += "Payment Package:" + paymentData.PackageName + "----";
            combinedInfo += "Payment Time:" + paymentData.PurchaseTime + "----";
            combinedInfo += "Payment Timezone:" + paymentData.TimeZone + "----";
        }

        combinedInfo += "Level:" +  User.Level.LevelNum + "----";
        combinedInfo += "GameVersion:" + PlatformConstants.GAME_VERSION + "----";
        combinedInfo += "OS:" + SystemInfo.operatingSystem + "----";
        combinedInfo += "DeviceModel:" + SystemInfo.deviceModel + "----";
        combinedInfo += "DeviceName:" + SystemInfo.deviceName + "----";
        combinedInfo += "DeviceType:" + SystemInfo.deviceType + "----";
        combinedInfo += "DeviceID:" + RocketAmplitude.Instance.getDeviceId() + "----";

		var parseConfig = PlatformConstants.GetConfig<ParseConfig>();
		if (parseConfig != null && ParseUser.CurrentUser != null) {
			combinedInfo += "ParseID:" + ParseUser.CurrentUser.ObjectId + "----";
		}

        if (PushHandler.Instance && !string.IsNullOrEmpty(PushHandler.Instance.DeviceToken))
        {
            combinedInfo += "PushToken:" + PushHandler.Instance.DeviceToken + "----";
        }  

        combinedInfo += "Mem:" + SystemInfo.graphicsMemorySize + "/" + SystemInfo.systemMemorySize + "/" + SystemInfo.maxTextureSize + "----";
        combinedInfo += "PayerStatus:" + User.Stats.PayerStatus + "----";
        combinedInfo += "TotalPurchased:" + User.Stats.SumPurchases + "----";

        // Every resource with a non-zero count is appended, except WinPoints, so the string grows
        // with the user's resource count.
        foreach(var res in User.Resources)
        {
            if (res.Value.Name != "WinPoints" && res.Value.Count != 0)
                combinedInfo += res.Value.Name + ":" + res.Value.Count + "----";
        }

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(combinedInfo);
        var returner = Convert.ToBase64String(bytes);
        
        return returner;
    }

    /// <summary>
    /// Opens the device mail client with a prefilled VIP-matching request. Subject and body are
    /// already percent-encoded for a mailto URL, which is why spaces appear as %20 and line breaks
    /// as %0D%0A.
    /// </summary>
    public void InvokeMatchingEmail()
    {
        var subject = "subject=VIP%20Matching%20-%20" + User.UserID;
        var boil = "&body=[Please%20attach%20a%20screenshot%20of%20the%20game%20you%20would%20like%20us%20to%20match%20to%20this%20email.%0D%0A------------------%0D%0A";

        if (User.Stats.PayerStatus)
        {
            boil += "adbdb696ps++%20%0D%0A"; //PAYER TAGGING..
        }

        // The user id and the encoded diagnostics are placed after the body text.
        var url = "mailto:" + PlatformConstants.SUPPORT_EMAIL + "?" + subject + boil + User.UserID + "%0D%0A" + GenerateDataHash(null) + "%0D%0A%0D%0A";
        Application.OpenURL(url);
    }

    /// <summary>
    /// Same mailto scheme as InvokeMatchingEmail, with the source and build version added to the
    /// subject.
    /// </summary>
    public void InvokeSupportEmail(String source, PurchaseFailedPayload purchaseData = null)
    {
        var subject = "subject=In%20Game%20Support%20Request%20-%20" + source + "%20-%20" + PlatformConstants.STATS_GAME_VERSION + "%20-%20" + User.UserID;
        var boil = "&body=[Please%20Describe%20what%20is%20happening%20here]%0D%0A%0D%0A%0D%0A%0D%0APlease%20leave%20the%20following%20information%20intact%20as%20it%20helps%20us%20diagnose%20your%20issue%0D%0A------------------%0D%0A";

        // The purchase marker line is added only when purchase data is given. The same data is
        // also encoded into the diagnostics below.
        if (purchaseData != null)
        {
            boil += "%20CalreTro_Purchase_Support_DO_NOT_DELETE%20%0D%0A"; //FOR PURCHASE ISSUES, ALLOWS THEM TO SEE THE GATEWAY
        }
        if (User.Stats.PayerStatus)
        {
            boil += "adbdb696ps++%20%0D%0A"; //PAYER TAGGING..
        }

        var supportEmail = PlatformConstants.SUPPORT_EMAIL;
        // Users at VIP tier 4 or higher are sent to the VIP support address instead.
        if (VIPUserEx.CalculateVIPTier(User, PlatformConstants.GetConfig<VIPConfig>().Tiers) >= 4)
        {
            supportEmail = PlatformConstants.SUPPORT_EMAIL_VIP;
        }

        var url = "mailto:" + supportEmail + "?" + subject + boil + User.UserID + "%0D%0A" + GenerateDataHash(purchaseData) + "%0D%0A%0D%0A";
        Application.OpenURL(url);
    }

    /// <summary>
    /// Uploads the save file at most once per user. It requires the PublishBlob variant 1, a level
    /// above 1, and no recorded PublishBlob date.
    /// </summary>
    public void TryPublishBlob()
    {
        if (GetExperiment("PublishBlob") != 1)
            return;

        if (User.Level.LevelNum <= 1)
            return;

        if (User.GetDate("PublishBlob") != null)
            return;

        UnityRunner.Instance.StartCoroutine(PublishBlob());
    }

    
    /// <summary>
    /// Looks for the most recently written data file and uploads it as binary form data. Success is
    /// recorded as a date, so failures are tried again on a later TryPublishBlob call.
    /// </summary>
    private IEnumerator PublishBlob()
    {
        var dataPath = Application.persistentDataPath;


        // The sort is newest first. A missing file gets DateTime's default value, the earliest
        // possible date, so it sorts last and is skipped by FirstOrDefault.
        var tempList = new List<string>(LocalFilePersistence.DATA_FILES);
        tempList.Sort((s1, s2) =>
        {
            DateTime timeA = (File.Exists(dataPath + "/" + s1)) ? File.GetLastWriteTimeUtc(dataPath + "/" + s1) : new DateTime();
            DateTime timeB = (File.Exists(dataPath + "/" + s2)) ? File.GetLastWriteTimeUtc(dataPath + "/" + s2) : new DateTime();

            return timeB.CompareTo(timeA);
        });

        var existingFile = tempList.FirstOrDefault(f => File.Exists(dataPath + "/" + f));

        if (existingFile == null)
        {
            yield break;
        }

        var saveFileData = File.ReadAllBytes(dataPath + "/" + existingFile);

        string userKey = string.Empty;
        // Payers get a "p/" prefix on the upload key, which separates their files from non-payers'
        // files.
        if (User.Stats.SumPurchases > 0)
        {
            userKey += "p/";
        }
        userKey += User.UserID;

        WWWForm form = new WWWForm(); 
        form.AddField("key", userKey);
        form.AddBinaryData("file", saveFileData, userKey, "binary/octet-stream");

        WWW www = new WWW("https://publicblobs.example", form); 

        yield return www; 
        
        // The date is stored only when the request reports no error.
        if (String.IsNullOrEmpty(www.error))
        {
            User.SetDate("PublishBlob", DateTime.Now);
        }
    }


    /// <summary>
    /// Reports whether the fan-page like reward applies. If the reward was already granted, it
    /// reports true with an amount of 0. If Facebook is not ready or the user is not logged in, the
    /// callback is not called at all.
    /// </summary>
    public void CheckLike(Action<bool, double> resultCallback)
    {
        if (User.GetResource("LikeRewardGranted").Count >= 1)
        {
            resultCallback(true, 0);
        }
        else if (FacebookReady && FB.IsLoggedIn)
        {
            // A non-empty "data" list from the likes query counts as a like. The reward and the
            // granted marker are then applied in the same step.
            FB.API("me/likes/" + FAN_PAGE_ID, HttpMethod.GET,
                (IGraphResult result) =>
                {
                    if (String.IsNullOrEmpty(result.Error))
                    {
                        var dictResult = result.ResultDictionary;
                        object nextResult;
                        if (dictResult.TryGetValue("data", out nextResult))
                        {
                            var data = (List<object>)nextResult;
                            if (data.Count > 0)
                            {
                                StatsManager.Instance.LogEvent("fbFanPageLiked", new Dictionary<string, object>()
                                {
                                    {"playerLevel", User.Level.LevelNum.ToString()}
                                }, false, 0L, true);

                                // The reward amount comes from the LikeReward gift in the last
                                // bundle config, and the same gift is read again for the callback
                                // amount.
                                User.UpdateResource(User.LastBundleConfig.GetGift("LikeReward"));
                                User.UpdateResource(new Resource{ Name = "LikeRewardGranted", Count = 1});

                                resultCallback(true, User.LastBundleConfig.GetGift("LikeReward").Count);
                                return;
                            }
                        }
                    }

                    resultCallback(false, 0);
                });
        }
    }

    /// <summary>
    /// One-time reward for being logged in to Facebook. It returns the amount granted, or 0 when
    /// not logged in or already rewarded.
    /// </summary>
    public double GrantLoginReward()
    {
        if (FB.IsLoggedIn && User.GetResource("FBLoginRewardGranted").Count < 1)
        {
            User.UpdateResource(User.LastBundleConfig.GetGift("FBLoginReward"));
            User.UpdateResource(new Resource { Name = "FBLoginRewardGranted", Count = 1 });
            return User.LastBundleConfig.GetGift("FBLoginReward").Count;
        }

        return 0;
    }

    /// <summary>
    /// Duplicates are detected with Contains, so adding the same store again is a no-op. A new
    /// store is appended after the existing ones, so Initialize never loads from it.
    /// </summary>
    public void AddPersistence(IPersistence persistence)
    {
        if (Persistence.Contains(persistence))
        {
            return;
        }

        var newList = Persistence.ToList();
        newList.Add(persistence);

        Persistence = newList.ToArray();
    }

    #region Facebook Stuff

    /// <summary>
    /// Only logs the ids of pending app requests. Nothing is stored or granted.
    /// </summary>
    public void CheckFBRequests()
    {
        if (FB.IsLoggedIn)
        {
            FB.API("me/apprequests", HttpMethod.GET,
                (IGraphResult result) =>
                {
                    if (String.IsNullOrEmpty(result.Error))
                    {
                        var dictResult = result.ResultDictionary;
                        object nextResult;
                        if (dictResult.TryGetValue("data", out nextResult))
                        {
                            var data = (List<object>)nextResult;

                            foreach (var requestData in data)
                            {
                                Debug.Log("REQUEST: " + ((Dictionary<string, object>)requestData)["id"]);
                            }
                        }
                    }
                });
        }
    }

    private static Facebook.Unity.FacebookDelegate<IGraphResult> cachedGraphCallback;

    /// <summary>
    /// Deletes the request through the Graph API. The gift is granted and the callback runs only
    /// when the delete succeeds; on error neither happens.
    /// </summary>
    public void RedeemRequest(string id, string giftId, Action callback)
    {
        if (FB.IsLoggedIn)
        {
            FB.API(id, HttpMethod.DELETE,
                (IGraphResult result) =>
                {
                    if (String.IsNullOrEmpty(result.Error))
                    {
                        User.UpdateResource(User.LastBundleConfig.GetGift(giftId));
                        callback();
                    }
                });
        }
    }

    /// <summary>
    /// Pulls the friend list with install status and names, merges each friend into User.FBFriends,
    /// then saves once and raises OnFBFriendsUpdated.
    /// </summary>
    public void UpdateFriends()
    {
        if (FB.IsLoggedIn)
        {
            FB.API("me/friends?fields=installed,first_name,last_name,name,gender", HttpMethod.GET,
                (IGraphResult result) =>
                {
                    if (String.IsNullOrEmpty(result.Error))
                    {
                        var dictResult = result.ResultDictionary;
                        object nextResult;
                        if (dictResult.TryGetValue("data", out nextResult))
                        {
                            var data = (List<object>)nextResult;

                            foreach (var requestData in data)
                            {
                                var friendDict = requestData as Dictionary<string, object>;

                                string id = null;
                                string name = null;
                                string fname = null;
                                string lname = null;
                                string gender = null;
                                bool installed = false;
                                object obj;
                                // Entries without an id are skipped entirely. Fields missing from
                                // an entry are passed as null, or false for installed.
                                if (friendDict.TryGetValue("id", out obj))
                                {
                                    id = (string)obj;

                                    if (friendDict.TryGetValue("name", out obj))
                                    {
                                        name = (string)obj;
                                    }

                                    if (friendDict.TryGetValue("first_name", out obj))
                                    {
                                        fname = (string)obj;
                                    }

                                    if (friendDict.TryGetValue("last_name", out obj))
                                    {
                                        lname = (string)obj;
                                    }

                                    if (friendDict.TryGetValue("gender", out obj))
                                    {
                                        gender = (string)obj;
                                    }

                                    if (friendDict.TryGetValue("installed", out obj))
                                    {
                                        installed = (bool)obj;
                                    }

                                    UpdateFriend(id, installed, name, fname, lname, gender);
                                }
                            }

                            // Saving comes after the loop, so install bounties granted in
                            // UpdateFriend are saved together.
                            Save(true);

                            if (OnFBFriendsUpdated != null)
                            {
                                OnFBFriendsUpdated();
                            }
                        }
                    }
                });
        }
    }

    /// <summary>
    /// A friend is offered for invites only if they have not installed and no bounty has been
    /// collected for them.
    /// </summary>
    public List<FBFriend> GetValidInviteFriends()
    {
        var newList = new List<FBFriend>();

        foreach (var key in User.FBFriends.Keys)
        {
            var friend = User.FBFriends[key];

            if (!friend.CollectedInviteBounty && !friend.CollectedInstallBounty && !friend.Installed)
            {
                // With a zero-day window, any friend whose last invite lies in the past passes, as
                // does one never invited.
                if(friend.LastInvite == null || friend.LastInvite < DateTime.UtcNow - TimeSpan.FromDays(0))
                {
                    newList.Add(friend);
                }
            }
        }

        return newList;
    }

    /// <summary>
    /// Creates the friend entry when it is first seen and overwrites names and gender on every
    /// update. Installed is only ever set to true here, never back to false.
    /// </summary>
    public void UpdateFriend(string id, bool installed, string name, string fname, string lname, string gender)
    {
        FBFriend friend;

        if (User.FBFriends.ContainsKey(id))
        {
            friend = User.FBFriends[id];
        }
        else
        {
            friend = new FBFriend
            {
                ID = id
            };

            User.FBFriends[id] = friend;
        }

        friend.Name = name;
        friend.FirstName = fname;
        friend.LastName = lname;
        friend.Gender = gender;

        if (installed)
        {
            friend.Installed = true;

            // The install bounty is granted once, only when the friend was invited, a bounty gift
            // is named, and neither bounty was collected. The same amount is added to
            // InviteBountyTotal.
            if (friend.LastInvite != null && 
                !string.IsNullOrEmpty(friend.InstallBounty) &&
                !friend.CollectedInstallBounty && 
                !friend.CollectedInviteBounty)
            {
                User.UpdateResource(User.LastBundleConfig.GetGift(friend.InstallBounty));
                User.GetResource("InviteBountyTotal").Count += User.LastBundleConfig.GetGift(friend.InstallBounty).Count;

                friend.CollectedInstallBounty = true;
            }
        }
    }

    #endregion

    /// <summary>
    /// Starts from 1, or from the override when it is set, then multiplies by an active
    /// BonusXPModifier for "All" or for this machine. Example: override 2 with a 1.5 boost gives 3.
    /// </summary>
    public double GetExpMultiplier(String currentMachine = "None") {
        double bonus = 1.0;

        if (!double.IsNaN((double) ExpMultiplierOverride))
        {
            // Use override
            bonus = ExpMultiplierOverride;
        }

        // Machine names are matched exactly, so the default "None" gets the boost only through
        // "All".
        var xpBoost = Modifier.GetActive<BonusXPModifier>();
        if(xpBoost != null) {
            if(xpBoost.Machines.IndexOf("All") != -1 || xpBoost.Machines.IndexOf(currentMachine) != -1) { // All or this machine get boost
                bonus *= xpBoost.XPMultiplier;
            }
        }
        
        return bonus;
    }

    /// <summary>
    /// Whole days since install, rounded down: 2.9 days reads as "2". InstallDate must be set,
    /// since reading Value of an empty nullable throws.
    /// </summary>
    public string GetPlayerTenure() {
        var daysInGame = Math.Floor((DateTime.UtcNow - User.Stats.InstallDate.Value).TotalDays);

        return daysInGame.ToString();
    }

    /// <summary>
    /// Same calculation as GetPlayerTenure, returned as a number instead of text.
    /// </summary>
    public double GetPlayerTenureDays() {
        var daysInGame = Math.Floor((DateTime.UtcNow - User.Stats.InstallDate.Value).TotalDays);

        return daysInGame;
    }

    //THIS IS A FIX FOR A RACE CONDITON, SOMETIMES A USER WILL SPIN, WHILE THE EVENT THAT GIVES THE CASH UP TO THEIR VISUALLY DISPLAYED LEVEL HAS NOT HAPPENED, 
    //THIS IS NO LONGER AN ISSUE, BECAUSE WE NOW KEEP A SERVER SIDE COPY OF HIGHEST LEVEL, AND CHECK AGAINST THAT VALUE NOT THE USER VALUE DURING GAMEPLAY..
    public void CheckPlayerLevelFallback()
    {
        // Acts only when the derived level is below the highest level ever granted. It raises
        // experience to that level's requirement, so the derived level catches up.
        if (User.Level.LevelNum < User.HighestGrantedLevel)
        {
            var calculatedLevel = GameConfig.Instance.Levels.Find(l => l.LevelNum == User.HighestGrantedLevel);

            if (calculatedLevel != null)
            {
                User.Exp = calculatedLevel.RequiredExp;
            }
        }
    }
    
	/// <summary>
	/// Allowed when the gift has never been claimed, or when at least one day has passed since the
	/// last claim according to DaysSinceDate.
	/// </summary>
	public bool CanGetGiftFromRocket()
	{
		if (!User.SaleTimestamps.ContainsKey("GiftFromRocket") || Util.DaysSinceDate(User.SaleTimestamps["GiftFromRocket"], false) >= 1)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Records local time. CanGetGiftFromRocket reads this timestamp to enforce the one-day gap.
	/// </summary>
	public void ClaimedGiftFromRocket()
	{
		User.SaleTimestamps["GiftFromRocket"] = DateTime.Now;
	}

	/// <summary>
	/// Points are added only for positive amounts, but the tier check and UI refresh below always
	/// run.
	/// </summary>
	public void AddVIPPoints(double amount, string source)
	{
		if (amount > 0d)
		{
			VIPUserEx.AddVIPPoints(User, amount, source);
		}

		// Refresh UI on slot machines so tier card changes.
		UpdateVIPData();
	}

	/// <summary>
	/// The tier-change flag passed to the UI must be computed before CheckVipLevelUp runs.
	/// LastVipTier is updated only at the end, so both see the old tier.
	/// </summary>
	public void UpdateVIPData()
	{
		var currentTier = VIPUserEx.CalculateVIPTier(User);

		var uiLogic = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
		// The in-machine VIP UI is refreshed only under the VIP_UIv2 variant and only while a slot
		// machine UI is showing.
		if (uiLogic != null && GetExperiment("VIP_UIv2") == 1 && uiLogic.CurrentSlotMachineUI != null)
		{
			uiLogic.CurrentSlotMachineUI.UpdateVIPUI(LastVipTier != currentTier);
		}

		CheckVipLevelUp();

		LastVipTier = currentTier;
	}

	/// <summary>
	/// Reacts only to a change of tier. On any change it sets the network VIP tier, schedules
	/// notifications, opens matching special offers, logs the event, and shows a dialog. When that
	/// dialog closes, lobby cards unlocked by the change are animated.
	/// </summary>
	private void CheckVipLevelUp()
	{
		var currentTier = VIPUserEx.CalculateVIPTier(User);

		// Equal tiers end here, which includes the first call after Initialize has set
		// LastVipTier.
		if (currentTier == LastVipTier)
		{
			return;
		}

        Talvirio.RocketNetwork.VipTier = currentTier;
        // A previous tier of 0 or below, including -1 before any calculation, counts as reaching
        // VIP for the first time. First-time triggers and offers fire in addition to the level-up
        // ones.
        if(LastVipTier <= 0) {
            var vipTriggerParams = new TriggerParams();
            IncentiveManager.Instance.ScheduleTriggeredNotifications<VIPFirstTimeTrigger, TriggerParams>(vipTriggerParams);
            var sale = SpecialOfferManager.Instance.GetActiveOffer<VIPFirstTimeTrigger, TriggerParams>(vipTriggerParams);
            if(sale != null){
                UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(sale));
            }
        }
        // Level-up notifications and offers are keyed by the new tier.
        var triggerParams = new VIPLevelUpTriggerParams(currentTier);
        IncentiveManager.Instance.ScheduleTriggeredNotifications<VIPLevelUpTrigger, VIPLevelUpTriggerParams>(triggerParams);
        SpecialOffer special = SpecialOfferManager.Instance.GetActiveOffer<VIPLevelUpTrigger, VIPLevelUpTriggerParams>(triggerParams);
        if(special != null){
            UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(special));
        }

        StatsManager.Instance.LogEvent("vipLevelUp", new Dictionary<string, object>()
            {
                {"vipTier", currentTier},
            });

		// The dialog, and with it the card animation, appears only when a UILogic exists in the
		// scene.
		var uiLogic = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
		if (uiLogic != null)
		{
			VIPMemberDialog dialog;
			if(GetExperiment("VIP_UIv2") == 1 && uiLogic.CurrentSlotMachineUI != null) {
				dialog = uiLogic.CurrentSlotMachineUI.UIShowVIPMemberDialog("VIPLevelUp", true);
			} else {
				dialog = uiLogic.ShowVIPMemberDialog(true, new Vector3(-340, 220, 0), "VIPLevelUp");
			}
			// The previous tier is captured now because UpdateVIPData overwrites LastVipTier
			// before the dialog closes.
			var previousTier = LastVipTier;
			dialog.OnDialogClosed += () => {
				var vipConfig = PlatformConstants.GetConfig<VIPConfig>().Tiers;
				// Math.Max turns a previous tier of -1 into index 0. Example: going from tier 1 to
				// tier 3 animates cards whose requirement is above tier 1's and at most tier 3's.
				// A drop in tier matches no cards.
				var oldPoints = vipConfig[Math.Max(previousTier, 0)].PointRequirement;
				var newPoints = vipConfig[currentTier].PointRequirement;

				var lobbyCards = Util.FindAllLobbyCards();

				var cardsMatching = lobbyCards.Where(card => card.VIPTier.PointRequirement > oldPoints && card.VIPTier.PointRequirement <= newPoints);

				foreach (var card in cardsMatching)
				{
					card.PlayUnlockAnimation(false);
				}
			};
		}
	}

    /// <summary>
    /// The featured flag passed to stats is true only when the isFeatured resource is exactly 1.
    /// TrackOutflow follows the same rule.
    /// </summary>
    public void TrackInflow(string sourceName, double count) {
        User.Stats.TrackInflow(sourceName, count, User.GetResource("isFeatured").Count == 1);
    }

    public void TrackOutflow(string sourceName, double count) {
        User.Stats.TrackOutflow(sourceName, count, User.GetResource("isFeatured").Count == 1);
    }

	/// <summary>
	/// The master switch must be non-zero before the version is read. A version of 1 or 2 selects a
	/// mode, and any other value, including the missing-experiment default of 0, means Original.
	/// </summary>
	public DDEconStatus GetDDEconStatus()
	{
		if (GetExperiment("DDNewEconomyMaster") == 0)
		{
			return DDEconStatus.Off;
		}

		var ddVersion = GetExperiment("DDNewEconomy");
		switch (ddVersion)
		{
			case 1:
				return DDEconStatus.ProgAndTournaments;

			case 2:
				return DDEconStatus.Overhaul;

			default:
				return DDEconStatus.Original;
		}
	}

    /// <summary>
    /// MuteMusic and MuteSound are cleared on every call, so only MuteAll is honoured afterwards.
    /// </summary>
    public void UpdateGameVolume()
    {
        User.MuteMusic = User.MuteSound = false;
        
        // When muting, the current listener volume is saved before it is zeroed. Unmuting later
        // restores that saved value.
        if (User.MuteAll) {
            this.currentVolume = AudioListener.volume;
            AudioListener.volume = 0.0F;
        } else {
            AudioListener.volume = currentVolume;
        }
    }
}
