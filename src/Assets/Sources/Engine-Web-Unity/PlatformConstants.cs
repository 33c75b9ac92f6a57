/*
 * Holds app-wide static settings plus a registry of typed configuration objects, built once when
 * the type is first used. Field initializers run first, in textual order, and then the static
 * constructor replaces the registry with the filled list. GetConfig returns the first entry whose
 * runtime type exactly matches the requested type. VIPConfig is the exception: there are two
 * entries, told apart by Economy, and the user's DDEcon status chooses which one is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talvirio.Api;
using UnityEngine;

namespace Engine
{
	public class PlatformConstants
	{
		public static string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
		public static string FACEBOOK_STAGING_APP_ID = "YOUR_FACEBOOK_STAGING_APP_ID";
		public static string FACEBOOK_LIKE_URL = "https://www.facebook.com/ExampleSlotsCommunity/";
		public static string APP_PREFIX = "clq";
		public static string LINK_SCHEME = "ClassicQuest";
		public static string GAME_VERSION = "1.1.0";
		public static string STATS_GAME_VERSION = "1.1.1";
		public static string APP_TYPE = "slots";

		public static string REMOTE_BASE = "https://cdn.example";
		/// <summary>
		/// Computed once at type initialization from REMOTE_BASE, which is declared above it and so
		/// is already set; assigning REMOTE_BASE later does not update this value.
		/// </summary>
		public static string REMOTE_GAME_BASE = REMOTE_BASE + "/" + "ClassicQuest";

		public static string SUPPORT_EMAIL = "support@slots.example";
		public static string SUPPORT_EMAIL_VIP = "vip@slots.example";
		public static string SUPPORT_FAQ = "https://support.example/hc/en-us";
		public static string HIGHEST_WIN_LEADERBOARD_NAME = "WSTHighestWinLeaderboard";

        /// <summary>
        /// Static readonly may still be reassigned inside the static constructor, which is what
        /// happens; the empty list created here is discarded.
        /// </summary>
        static readonly List<object> PlatformConfigs = new List<object>();
        public static PurchaseManager PurchaseManager = new PurchaseManager();
		public static double StartingCredits = 0;
		public static IPersistence[] Persistence = new IPersistence[]{
			new LocalFilePersistence()};

		public static List<Incentive> RetentionIncentives = new List<Incentive> {
			new RetentionIncentive().Init(1, 500000, 11000),
			new RetentionIncentive().Init(2, 500000, 12000),
			new RetentionIncentive().Init(3, 500000, 13000),
			new RetentionIncentive().Init(5, 500000, 14000),
			new RetentionIncentive().Init(7, 500000, 15000),
		};

		public static Incentive AfterNoonIncentive = new NoonIncentive().Init(500000);

		static PlatformConstants()
		{
			// Entries are searched in list order, so when two entries share a type, the one added
			// first is what a plain lookup finds.
			PlatformConfigs = new List<object> {
				new AdjustConfig ("YOUR_ADJUST_APP_TOKEN", "YOUR_ADJUST_EVENT_TOKEN_1", "YOUR_ADJUST_EVENT_TOKEN_2", "YOUR_ADJUST_EVENT_TOKEN_3"),
				new ChartboostConfig ("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE"),
				new GooglePaymentConfig("YOUR_GOOGLE_PLAY_PUBLIC_KEY"),
				new RateAppConfig ("market://details?id=com.example.ClassicFreeSlotsQuest"),
				new AdMobConfig ("YOUR_ADMOB_AD_UNIT_ID_1", "YOUR_ADMOB_AD_UNIT_ID_2", null),
				new ApplovinConfig(),
			};

			PlatformConfigs.Add(new AmplitudeConfig("YOUR_AMPLITUDE_API_KEY_1", "YOUR_AMPLITUDE_API_KEY_2"));
			PlatformConfigs.Add(new ParseConfig("YOUR_PARSE_APPLICATION_ID", "YOUR_PARSE_KEY_1", "YOUR_PARSE_KEY_2"));
			PlatformConfigs.Add(new BugsnagConfig("YOUR_BUGSNAG_API_KEY", Bugsnag.LogSeverity.Error));
			PlatformConfigs.Add(new SingularConfig("YOUR_SINGULAR_API_KEY"));

			PlatformConfigs.Add(new FacebookConfig{CreditGrantOnSignup = 1000});

			PlatformConfigs.Add(new FacebookGiftConfig {
				Gifts = new List<OpenGraphGift>{
					new OpenGraphGift{ObjectId="YOUR_OPEN_GRAPH_OBJECT_ID", Title="Send Credits to your friends", Message="Gift free credits to your friends", Data="{\"type\":\"credits\"}"}
				}
			});

			// Looked up from the list just built, so the incentive values land on the same object
			// GetConfig later returns; the null check skips this step if no RateAppConfig entry is
			// registered.
			RateAppConfig RateConfig = PlatformConfigs.FirstOrDefault((o) => o is RateAppConfig) as RateAppConfig;
			if (RateConfig != null)
			{
				RateConfig.CreditIncentive = 1000000;
				RateConfig.CreditReviewIncentive = 2000000;
			}

			// Economy 0 tier table, ordered by ascending PointRequirement. It is added before the
			// Economy 1 table, so a first-match lookup that ignores Economy returns this one.
			PlatformConfigs.Add(new VIPConfig
				{
					PointsEarnedPerDollar = 0,
					GrandFatherCreditsPerDollar = 0,
					Economy = 0,
					Tiers = new VIPTier[]
					{
						new VIPTier{Name="Bronze", CreditBonusPercent=0f, DailyBonusPercent=0f, PointRequirement=0, TierColor=global::Util.GetColor(117, 62, 33, 255)},
						new VIPTier{Name="Silver", CreditBonusPercent=0.1f, DailyBonusPercent=1.5f, PointRequirement=500, TierColor=global::Util.GetColor(104, 104, 104, 255)},
						new VIPTier{Name="Gold", CreditBonusPercent=0.3f, DailyBonusPercent=2f, PointRequirement=2500, TierColor=global::Util.GetColor(180, 134, 20, 255)},
						new VIPTier{Name="Sapphire", CreditBonusPercent=0.5f, DailyBonusPercent=3f, PointRequirement=12500, TierColor=global::Util.GetColor(0, 50, 95, 255)},
						new VIPTier{Name="Emerald", CreditBonusPercent=0.75f, DailyBonusPercent=5f, PointRequirement=40000, TierColor=global::Util.GetColor(1, 66, 13, 255)},
						new VIPTier{Name="Ruby", CreditBonusPercent=1, DailyBonusPercent=7f, PointRequirement=100000, TierColor=global::Util.GetColor(102, 0, 0, 255)},
						new VIPTier{Name="Diamond", CreditBonusPercent=1.5f, DailyBonusPercent=10, PointRequirement=500000, TierColor=global::Util.GetColor(74, 161, 154, 255)},
						new VIPTier{Name="Black", CreditBonusPercent=2.0f, DailyBonusPercent=15, PointRequirement=1000000, TierColor=global::Util.GetColor(57, 37, 85, 255)},
					}
				});

			// Economy 1 tier table, with the same names and point thresholds but larger daily
			// bonuses and no TierColor. For example, Silver gives 2 here against 1.5 above.
			PlatformConfigs.Add(new VIPConfig
				{
					PointsEarnedPerDollar = 0,
					GrandFatherCreditsPerDollar = 0f,
					Economy = 1,
					Tiers = new VIPTier[]
					{
						new VIPTier{Name="Bronze", CreditBonusPercent=0f, DailyBonusPercent=0f, PointRequirement=0},
						new VIPTier{Name="Silver", CreditBonusPercent=0.1f, DailyBonusPercent=2f, PointRequirement=500},
						new VIPTier{Name="Gold", CreditBonusPercent=0.3f, DailyBonusPercent=4f, PointRequirement=2500},
						new VIPTier{Name="Sapphire", CreditBonusPercent=0.5f, DailyBonusPercent=10f, PointRequirement=12500},
						new VIPTier{Name="Emerald", CreditBonusPercent=0.75f, DailyBonusPercent=15f, PointRequirement=40000},
						new VIPTier{Name="Ruby", CreditBonusPercent=1f, DailyBonusPercent=20f, PointRequirement=100000},
						new VIPTier{Name="Diamond", CreditBonusPercent=1.5f, DailyBonusPercent=30f, PointRequirement=500000},
						new VIPTier{Name="Black", CreditBonusPercent=2.0f, DailyBonusPercent=40f, PointRequirement=1000000},
					}
				});

			PlatformConfigs.Add(new BranchData(LINK_SCHEME, "YOUR_BRANCH_KEY"));

			PlatformConfigs.Add(new UXConfig
			{
				VariableWinSpeed = true,
				FadeoutTransitionToLobby = true,
				SpinLossPause = 0.0f,
				SpinStandardWinPause = 0.25f,
				SpinBigWinPause = 0.5f,
				SpinAcceleration = 0.15f,
				ShiftDelay = 0.1f,
				ShiftSymbolSpeed = 0.15f,
				ShiftStepDelay = 0.15f,
				AnticipationSpeed = 2.0f,
				AnticipationTime = 1.5f,
				BigWinMaxDuration = 5.0f,
			});

			PlatformConfigs.Add(new MissionAppConfig{
				UseSplineCurve = true,
				DisableCompletedPath = true,
				DisableLeveling = true,
				DisableEnergy = true,
				FreePlayUnlockStage = 10,
				BreakChainsDescription = "Break the Chain!",
            });

			PlatformConfigs.Add(new ResourceConfig
			{
				PurchasePageName = "SecondaryPage",
				ResourceName = "Energy",
			});

			PlatformConfigs.Add(new DailyBonusConfig
            {
				StreakMultiplier = 500000,
			});

			PlatformConfigs.Add(
				new TalvirioConfig("https://talvirio.example", "classic-quest",
					postInterval: 30f,
					eventsPerPost: 4,
					accountsPerPage: 30,
					rankingsPerPage: 16));
		}

		/// <summary>
		/// Returns null when no entry matches, because the final `as` cast yields null when
		/// FirstOrDefault finds nothing.
		/// </summary>
		public static ConfigType GetConfig<ConfigType>() where ConfigType : class
        {
			if (PlatformConfigs == null)
			{
        	return null;
			}

			Type type = typeof(ConfigType);
			// For VIPConfig the status decides which table is returned: Overhaul gives Economy 1
			// (Gold daily bonus 4), and any other non-Off status gives Economy 0 (Gold 2). When
			// the status is Off, the lookup falls through to the generic match below, which also
			// returns Economy 0 because that entry comes first.
			if (type == typeof(VIPConfig) && UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off)
			{
				if(UserManager.Instance.GetDDEconStatus() == DDEconStatus.Overhaul)
					return PlatformConfigs.FirstOrDefault(config => config.GetType() == type && (config as VIPConfig).Economy == 1) as ConfigType;
				else
			        return PlatformConfigs.FirstOrDefault(config => config.GetType() == type && (config as VIPConfig).Economy == 0) as ConfigType;
			}
            // The test is exact GetType equality, so asking for a base class or interface type
            // returns null even if a derived config is registered.
            return PlatformConfigs.FirstOrDefault(config => config.GetType() == type) as ConfigType;
        }
	}
}
