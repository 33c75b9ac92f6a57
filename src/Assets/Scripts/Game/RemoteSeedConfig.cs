/*
 * Manages a purchase-triggered machine seed window driven by the "PostPurchase_Seed" experiment.
 * The static methods grant the window by storing an expiry date on the user, count spins in a
 * "SeedCounter" resource, and choose a variant from the experiment value. Request fetches the seed
 * JSON from the web against a timeout. If the remote copy is not ready when the timeout fires, it
 * falls back to a file in persistent storage and then to a Resources asset, and it calls the
 * callback once at most.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Engine;

public class RemoteSeedConfig
{
	public const string CONFIG_NAME = "SeedConfig.txt";
	public const string CONFIG_NAME_LOCAL = "SeedConfig";
	private const string EXPERIMENT_NAME = "PostPurchase_Seed";
	private const string DATE_KEY = "PurchaseSeedExpire";
	private const string SEED_USE_KEY = "SeedCounter";
	
	public string FileVersion { get; set; }
	public List<MachineSeedVariant> Variants { get; set; }

	public static bool IsEnabled()
	{
		return (UserManager.Instance.SeedConfig != null && UserManager.Instance.GetExperiment(EXPERIMENT_NAME) > 0);
	}

	/// <summary>
	/// Active means enabled and holding a stored expiry date that is still in the future. When no
	/// date is stored, the window is inactive.
	/// </summary>
	public static bool IsActive(UserManager userManager)
	{
		if (!IsEnabled()) {
			return false;
		}

		DateTime? dt = userManager.User.GetDate(DATE_KEY);
		return dt != null && DateTime.UtcNow < dt;
	}
	
	public static void TryGrantPurchaseSeed()
	{
		if (!IsEnabled()) {
			return;
		}

		UserManager userManager = UserManager.Instance;
		
		if (IsActive(userManager)) {
			return;
		}
		
		// The active check is skipped here because the window is not open yet; the variant's
		// Cooldown, in hours, sets how long it stays open.
		MachineSeedVariant seedVariant = GetSeedVariant(userManager, false);
		if (seedVariant != null) {
			userManager.User.SetDate(DATE_KEY, DateTime.UtcNow + TimeSpan.FromHours(seedVariant.Cooldown));

			StatsManager.Instance.LogEvent("seedEnabled", new Dictionary<string, object> {
				{"trigger", "PostPurchase"}
			});
		}
	}

	/// <summary>
	/// Returns false on the spin that reaches the variant's SpinLimit, after clearing both the
	/// counter and the expiry date. For example, with a limit of 3, the call that raises the count
	/// to 3 ends the window.
	/// </summary>
	public static bool IncrementSeedUse()
	{
		User user = UserManager.Instance.User;

		Engine.Resource resource = user.GetResource(SEED_USE_KEY);
		resource.Count++;

		MachineSeedVariant seedVariant = GetSeedVariant(UserManager.Instance);
		if (seedVariant != null && resource.Count >= seedVariant.SpinLimit) {
			user.Resources.Remove(SEED_USE_KEY);
			user.Dates.Remove(DATE_KEY);

			StatsManager.Instance.LogEvent("seedDisabled", new Dictionary<string, object> {
				{"trigger", "PostPurchase"}
			});
			return false;
		}
		return true;
	}

	public static MachineSeedVariant GetSeedVariant(UserManager userManager, bool checkActive = true)
	{
		if (checkActive && !IsActive(userManager)) {
			return null;
		}

		int experiment = UserManager.Instance.GetExperiment(EXPERIMENT_NAME);
		RemoteSeedConfig config = userManager.SeedConfig;
		if (config == null) {
			return null;
		}
		// Experiment values are 1-based indexes into Variants. With 3 variants, a value of 2
		// selects index 1, while a value of 5 is out of range and falls back to index 0.
		if (experiment > config.Variants.Count) {
			experiment = 0;
		} else {
			experiment--;
		}

		return config.Variants[experiment];
	}

	public class Request
	{
		/// <summary>
		/// Throws at construction instead of failing later, when a coroutine would need to deliver
		/// the result.
		/// </summary>
		public Request(Action<RemoteSeedConfig> onComplete)
		{
			if (onComplete == null) {
				throw new NullReferenceException("onComplete callback cant be null");
			}
			CompleteCallback = onComplete;
		}
		
		public RemoteSeedConfig Config { get; set; }
		public Action<RemoteSeedConfig> CompleteCallback { get; set; }
		private bool Expired { get; set; }

		public void Start(float timeoutSeconds)
		{
			UnityRunner runner = UnityRunner.Instance;
			// Both coroutines run side by side: whichever supplies a Config first triggers the
			// callback, and the timeout marks the request expired so a late remote reply is
			// ignored.
			runner.StartCoroutine(CheckTimeout(timeoutSeconds));
			runner.StartCoroutine(LoadRemote());
		}
		
		private IEnumerator CheckTimeout(float timeoutSeconds)
		{
			yield return new WaitForSeconds(timeoutSeconds);
			Expired = true;
			
			// If the remote copy arrived in time, it was already delivered and nothing more is
			// needed.
			if (Config != null) {
				yield break;
			}
			
			// No remote config loaded in time, try local disk
			string localFilePath = LocalFilePath;
			if (File.Exists(localFilePath)) {
				string jsonData = File.ReadAllText(localFilePath);
			
				if (!string.IsNullOrEmpty(jsonData)) {
					try {
						Config = JsonConvert.DeserializeObject<RemoteSeedConfig>(jsonData);
					} catch (Exception e) {
						Debug.LogError("Failed to deserialize local json file SeedConfig: " + e.Message);
					}
				}
			}
			
			if (Config == null) {
				// Fall back to local Resources file
				var localFile = Resources.Load(CONFIG_NAME_LOCAL) as TextAsset;
				
				if (localFile != null) {
					try {
						Config = JsonConvert.DeserializeObject<RemoteSeedConfig>(localFile.text);
					} catch (Exception e) {
						Debug.LogError("Failed to deserialize local SeedConfig: " + e.Message);
					}
				}
			}
			
			// Send off the local copy to the consumer
			TryNotifyComplete();
		}
		
		private IEnumerator LoadRemote()
		{
			using (WWW remoteFile = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/SeedConfig.txt")) {
				yield return remoteFile;
				
				// A reply after the timeout is discarded even if valid, because the consumer has
				// already been given the local copy.
				if (Expired || !string.IsNullOrEmpty(remoteFile.error)) {
					yield break;
				}
				
				try {
					string jsonData = Util.RemoveBOMFromData(remoteFile.bytes);
					Config = JsonConvert.DeserializeObject<RemoteSeedConfig>(jsonData);
					// The callback fires before the disk write, so a failed write only logs and
					// does not delay the consumer.
					TryNotifyComplete();
					File.WriteAllText(LocalFilePath, jsonData);
				} catch (Exception e) {
					Debug.LogError("Failed to deserialize remote SeedConfig.txt: " + e.Message);
				}
			}
		}
		
		private void TryNotifyComplete()
		{
			if (CompleteCallback != null) {
				CompleteCallback.Invoke(Config);
				// Clearing the callback makes later calls from the other coroutine do nothing.
				CompleteCallback = null;
			}
		}
		
		private static string LocalFilePath
		{
			get { return Application.persistentDataPath + "/SeedConfig.txt"; }
		}
	}
}

public class MachineSeedVariant
{
	public double Cooldown { get; set; }
	public int SpinLimit { get; set; }
	public Dictionary<string, Dictionary<string, List<uint>>> Machines { get; set; }
	
	/// <summary>
	/// Returns null when the machine or feature is missing; otherwise returns a new array copied
	/// from the stored list.
	/// </summary>
	public uint[] GetFeatureSeeds(string machineName, string featureName)
	{
		if (!Machines.ContainsKey(machineName) || !Machines[machineName].ContainsKey(featureName)) {
			return null;
		}
		
		return Machines[machineName][featureName].ToArray();
	}
}
