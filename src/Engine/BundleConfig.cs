using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Engine
{
	/// <summary>The "Bundles" data: machine bundles, lobby pages, carousel, high-roller rooms, card colours and gifts.</summary>
	public class BundleConfig
	{
		/// <summary>Promo platform folder of this build (Util.GetPromoPlatform), set at start.</summary>
		public static string CurrentPlatform { get; set; }

		public int ConfigVersion { get; set; }
		public int LobbyCardsVersion { get; set; }
		public List<BundleDescription> Bundles { get; set; }
		public List<LobbyLayoutConfig> LobbyLayouts { get; set; }
		public List<LobbyCarouselItem> LobbyCarouselItems { get; set; }
		public List<HighRollerConfig> HighRollerConfigs { get; set; }
		public List<LobbyCardColor> LobbyCardColors { get; set; }
		/// <summary>Gift id -> the resource it grants.</summary>
		public Dictionary<string, Resource> Gifts { get; set; }

		public BundleConfig()
		{
			Bundles = new List<BundleDescription>();
			LobbyLayouts = new List<LobbyLayoutConfig>();
			LobbyCarouselItems = new List<LobbyCarouselItem>();
			HighRollerConfigs = new List<HighRollerConfig>();
			LobbyCardColors = new List<LobbyCardColor>();
			Gifts = new Dictionary<string, Resource>();
		}

		public static BundleConfig LoadConfig(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				BundleConfig config = JsonConvert.DeserializeObject<BundleConfig>(reader.ReadToEnd(),
					new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
				Logger.Log("BundleConfig version " + config.ConfigVersion + " loaded: " + config.Bundles.Count + " bundles");
				return config;
			}
		}

		public Resource GetGift(string giftId)
		{
			Resource gift;
			return Gifts.TryGetValue(giftId, out gift) ? gift : null;
		}

		/// <summary>True when the lobby offers several machines (machine levels are shown then).</summary>
		public bool IsFullLobby()
		{
			return Bundles.Count > 1;
		}
	}
}
