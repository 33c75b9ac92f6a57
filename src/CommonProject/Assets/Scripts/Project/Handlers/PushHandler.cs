/*
 * Keeps a local list of server-defined push campaigns and decides which ones a user may still
 * collect. PushHandler, a singleton that survives scene loads, tags the device installation with
 * experiment variant and game version. It fetches campaign records through the request manager at
 * startup, on resume and when a push arrives while running, then rebuilds PendingPushData from
 * them. Listeners learn of each rebuilt list through OnPushDataReceived, and
 * PushData.IsUserEligible filters entries by time window, variant, platform, version and the
 * user's collected flag. Registration and fetching retry every second until the objects they
 * depend on exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using Parse;

public class PushData
{
    /// <summary>
    /// Joined with the push ID to form the user flag that marks a campaign as collected;
    /// IsUserEligible rejects any push whose flag is set.
    /// </summary>
    public const string FLAG_PREFIX = "CollectedPush_";

    public PushData(string id, bool isActive, string rewardType, int rewardAmount, DateTime startsAt, DateTime expiresAt, int experimentVariant, string platform, string targetVersion)
    {
        this.ID = id;
        this.IsActive = isActive;
        // A reward exists only when both a type and a positive amount are given, so a non-empty
        // type with amount 0 leaves Reward null and callers must check for it.
        this.Reward = (!string.IsNullOrEmpty(rewardType) && rewardAmount > 0) ? new Resource() { Name = rewardType, Count = rewardAmount } : null;
        this.StartsAt = startsAt;
        this.ExpiresAt = expiresAt;
        this.ExperimentVariant = experimentVariant;
        this.Platform = platform;
        this.TargetVersion = targetVersion;
    }

    public string ID { get; private set; }
    public bool IsActive { get; private set; }
    public Resource Reward { get; private set; }
    public DateTime StartsAt { get; private set; }
    public DateTime ExpiresAt { get; private set; }
    public int ExperimentVariant { get; private set; }
    public string Platform { get; private set; }
    public string TargetVersion { get; private set; }

    public bool IsUserEligible(Engine.User user)
    {
        // Without a current installation the device is treated as "android"; only Platform is
        // lowercased in the comparison below.
        string deviceOS = ParseInstallation.CurrentInstallation != null ? ParseInstallation.CurrentInstallation.DeviceType : "android";

        DateTime now = DateTime.UtcNow;

        // Both bounds are exclusive. When the server omits startsAt and expiresAt, both default to
        // the fetch time, so by any later check ExpiresAt > now fails and the push is never
        // eligible.
        bool activeAndTimely = IsActive && StartsAt < now && ExpiresAt > now;
        // A negative variant, the fetch default of -1, matches every experiment group.
        bool correctExperiment = ExperimentVariant < 0 || ExperimentVariant == UserManager.Instance.GetExperiment(PushHandler.PUSH_EXPERIMENT);
        bool correctPlatform = string.IsNullOrEmpty(Platform) || Platform.ToLower() == deviceOS;
        bool correctVersion = string.IsNullOrEmpty(TargetVersion) || TargetVersion == PlatformConstants.GAME_VERSION;
        // The user must not be null.
        bool pushNotCollected = !user.HasFlag(FLAG_PREFIX + ID);
        return activeAndTimely && correctExperiment && correctPlatform && correctVersion && pushNotCollected;
    }
}

public class PushHandler : MonoBehaviour
{
    public const string PUSH_EXPERIMENT = "PushNotifs";

    public static PushHandler Instance { get; private set; }
    /// <summary>
    /// Assumes a current installation exists; the property reads through it without a check.
    /// </summary>
    public string DeviceToken { get { return ParseInstallation.CurrentInstallation.DeviceToken; } }
    /// <summary>
    /// Cleared and refilled in place on each successful fetch, so a held reference sees the new
    /// contents.
    /// </summary>
    public List<PushData> PendingPushData { get; private set; }
    public event Action OnPushDataReceived;

    void Awake()
    {
        // Persisting across scenes keeps the push-received subscription below pointing at a live
        // handler.
        DontDestroyOnLoad(this.gameObject);
        Instance = this;
        this.PendingPushData = new List<PushData>();

        this.UpdateRegistration();
        this.FetchPendingPushData();
        ParsePush.ParsePushNotificationReceived += (object sender, ParsePushNotificationEventArgs args) =>
        {
            Debug.Log("Received push notif! args: " + args.StringPayload);
            this.FetchPendingPushData();
            StatsManager.Instance.LogEvent("pushReceivedWhileActive", new Dictionary<string, object>()
            {
                {"token", ParseInstallation.CurrentInstallation.DeviceToken},
                {"variant", UserManager.Instance.GetExperiment(PushHandler.PUSH_EXPERIMENT)}
            });
        };
    }

    void OnApplicationPause(bool isPausing)
    {
        // Refetches only on resume, not when the app is being paused.
        if (!isPausing)
        {
            this.FetchPendingPushData();
        }
    }    

    private void ClearBadgeCounter()
    {
        if (ParseInstallation.CurrentInstallation != null && !string.IsNullOrEmpty(ParseInstallation.CurrentInstallation.DeviceToken))
        {
            ParseInstallation.CurrentInstallation.Badge = 0;
            ParseInstallation.CurrentInstallation["badge"] = 0;
            Debug.Log("Clearing badge counter...");
            ParseInstallation.CurrentInstallation.SaveAsync();
        }
        else
        {
            StartCoroutine(RetryBadgeCounter());
        }
    }

    IEnumerator RetryBadgeCounter()
    {
        yield return new WaitForSeconds(1);
        Debug.Log("Retrying ClearBadgeCounter...");
        this.ClearBadgeCounter();
    }

    private void UpdateRegistration()
    {
        // Proceeds only when a device token and a logged-in user with an ID both exist; otherwise
        // it reschedules itself, so it keeps retrying each second until they do.
        if (ParseInstallation.CurrentInstallation != null && !string.IsNullOrEmpty(ParseInstallation.CurrentInstallation.DeviceToken) && UserManager.Instance.User != null && !string.IsNullOrEmpty(UserManager.Instance.User.UserID))
        {
            StatsManager.Instance.LogEvent("pushRegistered", new Dictionary<string, object>()
            {
                {"token", ParseInstallation.CurrentInstallation.DeviceToken},
                {"variant", UserManager.Instance.GetExperiment(PushHandler.PUSH_EXPERIMENT)}
            });
            // Custom installation fields let the server target pushes by experiment variant and
            // game version.
            ParseInstallation.CurrentInstallation["experimentVariant"] = UserManager.Instance.GetExperiment(PushHandler.PUSH_EXPERIMENT);
            ParseInstallation.CurrentInstallation["gameVersion"] = PlatformConstants.GAME_VERSION;
            ParseInstallation.CurrentInstallation["rocketDeviceToken"] = this.DeviceToken;
            Debug.Log("Updating push registration / installation...");
            Debug.Log(ParseInstallation.CurrentInstallation.DeviceToken);
            ParseInstallation.CurrentInstallation.SaveAsync();
        }
        else
        {
            StartCoroutine(RetryUpdateRegistration());
        }
    }

    IEnumerator RetryUpdateRegistration()
    {
        yield return new WaitForSeconds(1);
        Debug.Log("Retrying UpdateRegistration...");
        this.UpdateRegistration();
    }

    private void FetchPendingPushData()
    {
        if (PersistedLogicManager.Instance == null || PersistedLogicManager.Instance.RequestManager == null)
        {
            StartCoroutine(RetryFetchPendingPushData());
            return;
        }

        // The callback parses the response; on any failure below it returns early and leaves the
        // previous list and listeners untouched.
        PersistedLogicManager.Instance.RequestManager.SendRequest(
            "getPushData",
            new Dictionary<string, object> { { "now", DateTime.UtcNow }},
            (response) =>
            {
                if (response == null)
                {
                    return;
                }

                // A missing or non-string "response" value counts as failure.
                string status = response.ContainsKey("response") ? response["response"] as string : "no_response";
                if (status != "success")
                {
                    return;
                }

                // A missing "results" key gives an empty list, which still clears the data and
                // fires the event; a value that is not a List<object> casts to null and aborts
                // without clearing.
                List<object> results = response.ContainsKey("results") ? response["results"] as List<object> : new List<object>();
                if (results == null)
                {
                    return;
                }

                this.PendingPushData.Clear();
                foreach (object pushObj in results)
                {
                    // Entries that are not ParseObjects are skipped silently.
                    ParseObject push = pushObj as ParseObject;
                    if (push == null)
                    {
                        continue;
                    }
                    // Missing fields take defaults: inactive, no reward, variant -1 and empty
                    // platform and version, the last two matching any device.
                    this.PendingPushData.Add(new PushData(push.ObjectId,
                                                          push.ContainsKey("isActive") && push.Get<bool>("isActive"),
                                                          push.ContainsKey("rewardType") ? push.Get<string>("rewardType") : string.Empty,
                                                          push.ContainsKey("rewardAmount") ? push.Get<int>("rewardAmount") : 0,
                                                          push.ContainsKey("startsAt") ? push.Get<DateTime>("startsAt") : DateTime.UtcNow,
                                                          push.ContainsKey("expiresAt") ? push.Get<DateTime>("expiresAt") : DateTime.UtcNow,
                                                          push.ContainsKey("experimentVariant") ? push.Get<int>("experimentVariant") : -1,
                                                          push.ContainsKey("platform") ? push.Get<string>("platform") : string.Empty,
                                                          push.ContainsKey("gameVersion") ? push.Get<string>("gameVersion") : string.Empty));
                }

                // Fires after every successful parse, even when the new list is empty.
                if (this.OnPushDataReceived != null)
                {
                    this.OnPushDataReceived();
                }
            },
            (error) =>
            {
                // Request errors are only logged; no retry is scheduled.
                Debug.LogWarning(error.ToString());
            },
            string.Empty);
    }

    /// <summary>
    /// Unlike the other retry coroutines, this one loops on its own and calls FetchPendingPushData
    /// once, only after the managers exist.
    /// </summary>
    IEnumerator RetryFetchPendingPushData()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            Debug.Log("Retrying FetchPushData...");
            if (PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.RequestManager != null)
            {
                this.FetchPendingPushData();
                yield break;
            }
        }
    }
}
