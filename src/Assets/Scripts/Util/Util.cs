/*
 * Game-wide static helpers. Config loaders read JSON from a web response, either plain or
 * gzip-compressed, from the persistent data folder, or from app resources. The web loaders write
 * the BOM-stripped text to the persistent data folder, where the disk loader finds it later, and
 * FileVersion comparisons decide which copy is newer. The rest covers MD5 bucketing, Pacific time
 * and notification timing, credit formatting and parsing with K/M/B/T suffixes, VIP tier lookup,
 * scene loading and transform tweens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Engine;
using Holoville.HOTween;
using ICSharpCode.SharpZipLib.GZip;
using MiniJSON;
using UnityEngine;
using Object = UnityEngine.Object;

// Game-wide helpers: config files, experiment hashing, dates, number formatting, scene and object helpers.
// (A namespace Engine.Util also exists; code inside namespace Engine reaches this class as global::Util.)
public static class Util
{
	/// <summary>
	/// NoDecimals prints whole numbers, OptionalDecimals prints up to two decimals only when they
	/// are non-zero, and ShowDecimals always prints two.
	/// </summary>
	public enum DecimalFormat
	{
		NoDecimals,
		OptionalDecimals,
		ShowDecimals
	}

	public const string SLOT_LOADER_SCENE = "SlotLoader";
	public const string MULTI_SLOT_LOADER_SCENE = "MultiSlotLoader";
	public const string MULTI_LOAD_TYPE = "Multi";
	private const string VERSION_KEY = "FileVersion";

	private static readonly string[] CreditSuffixes = { "K", "M", "B", "T" };

	public static Dictionary<string, AssetBundle> RemoteDeluxeLobbyCardMap = new Dictionary<string, AssetBundle>();
	public static Dictionary<string, Texture2D> RemoteLobbyCardMap = new Dictionary<string, Texture2D>();

	#region Config files

	/// <summary>
	/// Returns null on a download error, an empty body, or any decompression or parse error. The
	/// decompressed text is written under fileName only when it parses.
	/// </summary>
	public static Dictionary<string, object> LoadCompressedConfigObjectFromWeb(WWW www, string fileName)
	{
		if (!string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0)
		{
			return null;
		}

		try
		{
			using (var input = new GZipInputStream(new MemoryStream(www.bytes)))
			using (var output = new MemoryStream())
			{
				input.CopyTo(output);
				return DeserializeAndSave(output.ToArray(), fileName);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Could not read compressed config " + fileName + ": " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// The uncompressed counterpart: it returns null on an error or an empty body, and on a parse
	/// failure it also returns null without saving anything.
	/// </summary>
	public static Dictionary<string, object> LoadDeserializedConfigObjectFromWeb(WWW www, string fileName)
	{
		if (!string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0)
		{
			return null;
		}

		return DeserializeAndSave(www.bytes, fileName);
	}

	/// <summary>
	/// Reads the copy that DeserializeAndSave wrote. Returns null when the file is missing or does
	/// not parse.
	/// </summary>
	public static Dictionary<string, object> LoadDeserializedConfigObjectFromDisk(string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		if (!File.Exists(path))
		{
			return null;
		}

		return Deserialize(RemoveBOMFromData(File.ReadAllBytes(path)));
	}

	/// <summary>
	/// Returns null when nothing loads under the name or the asset is not a TextAsset.
	/// </summary>
	public static Dictionary<string, object> LoadDeserializedConfigObjectFromApp(string resourceName)
	{
		var asset = Resources.Load(resourceName) as TextAsset;
		if (asset == null)
		{
			return null;
		}

		return Deserialize(RemoveBOMFromData(asset.bytes));
	}

	/// <summary>
	/// Any config beats a missing one; otherwise only a strictly higher FileVersion wins. For
	/// example, two configs without FileVersion both give -1, so the result is false.
	/// </summary>
	public static bool IsNewerVersionThan(Dictionary<string, object> config, Dictionary<string, object> other)
	{
		return other == null || GetVersionFromObject(config) > GetVersionFromObject(other);
	}

	public static int GetVersionFromObject(Dictionary<string, object> config)
	{
		object version;
		if (config == null || !config.TryGetValue(VERSION_KEY, out version))
		{
			return -1;
		}

		return Convert.ToInt32(version, CultureInfo.InvariantCulture);
	}

	public static string RemoveBOMFromData(byte[] data)
	{
		string text = Encoding.UTF8.GetString(data);
		// UTF-8 decoding leaves a leading byte-order mark as the character U+FEFF. It is trimmed
		// so the JSON starts at its first brace.
		return text.TrimStart('\uFEFF');
	}

	private static Dictionary<string, object> DeserializeAndSave(byte[] data, string fileName)
	{
		string text = RemoveBOMFromData(data);
		Dictionary<string, object> config = Deserialize(text);
		if (config != null)
		{
			// The file is overwritten with the BOM-free text, so later disk loads skip the
			// trimming step.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), text);
		}

		return config;
	}

	private static Dictionary<string, object> Deserialize(string text)
	{
		try
		{
			// Valid JSON whose top level is not an object, such as an array, yields null through
			// the as-cast.
			return Json.Deserialize(text) as Dictionary<string, object>;
		}
		catch (Exception e)
		{
			Debug.LogWarning("Could not parse config: " + e.Message);
			return null;
		}
	}

	public static void SetBundleExperiments(BundleConfig config)
	{
		// Nothing in the bundle config depends on experiments: carousel items carry their own
		// Experiment/Variant, which LobbyCarousel checks when it shows them.
	}

	#endregion

	#region Experiments

	public static byte[] HashString(string value)
	{
		using (var md5 = MD5.Create())
		{
			// Produces the 16-byte MD5 of the UTF-8 text, which ModBytes can reduce to a bucket.
			return md5.ComputeHash(Encoding.UTF8.GetBytes(value));
		}
	}

	// The bytes read as one big-endian number, modulo the given value.
	public static uint ModBytes(byte[] bytes, uint modulo)
	{
		ulong remainder = 0;
		foreach (byte b in bytes)
		{
			// The remainder stays below the modulo, so the shift never overflows a ulong. Example
			// with bytes {1, 2} and modulo 10: (0*256+1)%10 = 1, then (1*256+2)%10 = 8, and 258 %
			// 10 is indeed 8. A modulo of 0 throws.
			remainder = ((remainder << 8) + b) % modulo;
		}

		return (uint)remainder;
	}

	#endregion

	#region Dates

	private static TimeZoneInfo pacific;

	private static TimeZoneInfo Pacific
	{
		get
		{
			if (pacific == null)
			{
				// Tries the IANA id first and then the Windows id; a lookup that throws is ignored
				// and the next id is tried.
				foreach (string id in new[] { "America/Los_Angeles", "Pacific Standard Time" })
				{
					try
					{
						pacific = TimeZoneInfo.FindSystemTimeZoneById(id);
						break;
					}
					catch (Exception)
					{
					}
				}

				if (pacific == null)
				{
					// The fallback zone is a fixed UTC-8 with no daylight-saving rule.
					pacific = TimeZoneInfo.CreateCustomTimeZone("PST", TimeSpan.FromHours(-8), "PST", "PST");
				}
			}

			return pacific;
		}
	}

	public static DateTime ToPST(DateTime date)
	{
		return TimeZoneInfo.ConvertTimeFromUtc(ConvertToUTC(date), Pacific);
	}

	public static DateTime? ToPST(DateTime? date)
	{
		return date.HasValue ? ToPST(date.Value) : (DateTime?)null;
	}

	public static DateTime ConvertToLocal(DateTime date)
	{
		// Unspecified times are treated as UTC here too, matching ConvertToUTC.
		return date.Kind == DateTimeKind.Local ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
	}

	// Times of unspecified kind are taken as UTC, as the game keeps its dates.
	public static DateTime ConvertToUTC(DateTime date)
	{
		return date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);
	}

	public static DateTime FromUnixTimestamp(double seconds, DateTimeKind kind)
	{
		// Example: 86400 seconds gives 1970-01-02 00:00 UTC. Any kind other than Local returns
		// that UTC value.
		DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
		return kind == DateTimeKind.Local ? date.ToLocalTime() : date;
	}

	public static double DaysSinceDate(DateTime date, bool utc = true)
	{
		// The date should be on the chosen clock, because subtraction ignores DateTimeKind.
		return ((utc ? DateTime.UtcNow : DateTime.Now) - date).TotalDays;
	}

	public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
	{
		// Gives 0-6 days ahead, so a start already on that day is returned unchanged. Example:
		// from a Friday (5) to a Monday (1), (1-5+7)%7 = 3 days.
		int days = ((int)day - (int)start.DayOfWeek + 7) % 7;
		return start.AddDays(days);
	}

	// Moves a notification time (UTC) out of the player's night: 22:00-9:00 local becomes 9:00.
	public static DateTime EnsureGoodTiming(DateTime utcTime)
	{
		DateTime local = ConvertToLocal(utcTime);
		// Example: 03:00 local becomes 09:00 the same day, and 23:30 becomes 09:00 the next day.
		// Times from 09:00 to 21:59 are kept as they are.
		if (local.Hour < 9)
		{
			local = local.Date.AddHours(9);
		}
		else if (local.Hour >= 22)
		{
			local = local.Date.AddDays(1).AddHours(9);
		}

		return local.ToUniversalTime();
	}

	#endregion

	#region Credits and resources

	public static string CreditFormat(double value, bool abbreviate = false, bool addPrefix = true, DecimalFormat decimals = DecimalFormat.OptionalDecimals)
	{
		// Example: 1,234,567 is divided twice to 1.234567 with suffix index 1, giving "1.23M". The
		// loop stops at T, so 5e15 prints "5000T". With addPrefix false the number is still scaled
		// but the suffix is dropped.
		if (abbreviate && Math.Abs(value) >= 1000)
		{
			int index = -1;
			while (index < CreditSuffixes.Length - 1 && Math.Abs(value) >= 1000)
			{
				value /= 1000;
				index++;
			}

			return FormatNumber(value, decimals, false) + (addPrefix ? CreditSuffixes[index] : string.Empty);
		}

		return FormatNumber(value, decimals, true);
	}

	private static string FormatNumber(double value, DecimalFormat decimals, bool grouped)
	{
		// Uses invariant-culture patterns, so grouping is always "," and the decimal point always
		// ".". For example, 1234.5 with optional decimals prints "1,234.5".
		string integer = grouped ? "#,0" : "0";
		switch (decimals)
		{
			case DecimalFormat.ShowDecimals:
				return value.ToString(integer + ".00", CultureInfo.InvariantCulture);
			case DecimalFormat.OptionalDecimals:
				return value.ToString(integer + ".##", CultureInfo.InvariantCulture);
			default:
				return value.ToString(integer, CultureInfo.InvariantCulture);
		}
	}

	public static double ParseCreditFormat(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return 0;
		}

		// Reverses CreditFormat: commas are removed and at most one suffix is matched, ignoring
		// case. For example, "2.5k" gives 2.5 * 1000 = 2500. Text that still fails to parse gives
		// 0.
		text = text.Replace(",", string.Empty).Trim();
		double multiplier = 1;
		for (int i = 0; i < CreditSuffixes.Length && text.Length > 0; i++)
		{
			if (text.EndsWith(CreditSuffixes[i], StringComparison.OrdinalIgnoreCase))
			{
				// K is at index 0, so the power is i + 1 (K = 1000^1, M = 1000^2, and so on).
				multiplier = Math.Pow(1000, i + 1);
				text = text.Substring(0, text.Length - 1);
				break;
			}
		}

		double value;
		return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value * multiplier : 0;
	}

	public static string GetResourceDisplayString(Resource resource)
	{
		return CreditFormat(resource.Count, false, true, DecimalFormat.NoDecimals) + " " + resource.Name;
	}

	public static List<Bet> GetBets(int level, SlotConfig config)
	{
		// Falls back to the game-wide bets when there is no machine config or it has no bets for
		// the level.
		List<Bet> bets = config != null ? config.GetBetsForLevel(level) : null;
		if (bets == null || bets.Count == 0)
		{
			bets = GameConfig.Instance.GetBetsForLevel(level);
		}

		return bets;
	}

	public static int CalculateVIPTierByPoints(double points)
	{
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		if (config == null)
		{
			return 0;
		}

		VIPTier[] tiers = config.Tiers;
		// Assumes tiers are sorted by ascending PointRequirement; tier 0 is never tested. Example:
		// requirements 0, 100, 500 and 250 points stop at i = 2 and return tier 1. Points at or
		// above the last requirement give the last index, and an empty array gives -1.
		for (int i = 1; i < tiers.Length; i++)
		{
			if (points < tiers[i].PointRequirement)
			{
				return i - 1;
			}
		}

		return tiers.Length - 1;
	}

	public static Color GetColor(int r, int g, int b, int a)
	{
		// Maps 0-255 channel values to Unity's 0-1 range.
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	#endregion

	#region Scenes, lobby and objects

	/// <summary>
	/// Loads the machine scene; a multi-slot machine (LoadType "Multi") goes to the multi-slot loader instead,
	/// which takes its machine from MultiSlotLoader.TargetMachine.
	/// </summary>
	public static void LoadSlotLevel(string machineName)
	{
		// Records the stats location before the scene changes.
		StatsManager.Instance.GameLocation = machineName;
		LoadTarget target = Object.FindObjectOfType<LoadTarget>();
		if (target != null && target.LoadType == MULTI_LOAD_TYPE)
		{
			// Destroys the LoadTarget object and passes the machine name to the multi-slot loader
			// through its static field.
			Object.Destroy(target.gameObject);
			MultiSlotLoader.TargetMachine = machineName;
			Application.LoadLevel(MULTI_SLOT_LOADER_SCENE);
			return;
		}
		// Every other case, including when there is no LoadTarget, loads the single-slot loader.
		Application.LoadLevel(SLOT_LOADER_SCENE);
	}

	public static LobbyCard[] FindAllLobbyCards()
	{
		return Object.FindObjectsOfType<LobbyCard>();
	}

	public static bool WasMachinePurchased(string machineName)
	{
		return PurchasePackage.HasPurchased(machineName);
	}

	public static string GetPromoPlatform()
	{
		// Any platform other than iPhone or WebGL, including the editor and desktop, reports
		// "Android".
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
				return "iOS";
			case RuntimePlatform.WebGLPlayer:
				return "WebGL";
			default:
				return "Android";
		}
	}

	public static GameObject InstantiateOnParent(GameObject prefab, Transform parent)
	{
		var instance = Object.Instantiate(prefab);
		// Assigning transform.parent keeps the world pose, so the prefab's local position,
		// rotation and scale are copied afterwards to reproduce its layout under the new parent.
		instance.transform.parent = parent;
		instance.transform.localPosition = prefab.transform.localPosition;
		instance.transform.localRotation = prefab.transform.localRotation;
		instance.transform.localScale = prefab.transform.localScale;
		return instance;
	}

	// Random moves of the transform around its place that die down, ending where it started.
	public static Sequence MakeShake(Transform target, float duration, float strength, float stepTime)
	{
		var sequence = new Sequence();
		Vector3 origin = target.localPosition;
		// Uses at least one step. Example: duration 0.5 and stepTime 0.1 give 5 steps, which are 4
		// random offsets scaled by 1, 0.8, 0.6 and 0.4, then a final tween back to the start
		// position.
		int steps = Mathf.Max(1, Mathf.RoundToInt(duration / stepTime));
		for (int i = 0; i < steps - 1; i++)
		{
			float falloff = 1f - (float)i / steps;
			var offset = new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0f);
			sequence.Append(HOTween.To(target, stepTime, new TweenParms().Prop("localPosition", origin + offset * falloff)));
		}

		// The start position is captured when the sequence is built, so the shake ends there even
		// if the target moves before it plays.
		sequence.Append(HOTween.To(target, stepTime, new TweenParms().Prop("localPosition", origin)));
		return sequence;
	}

	public static void LogHandler(string message)
	{
		Debug.Log(message);
	}

	#endregion
}
