/*
 * Runs the startup loading sequence that comes before the first game scene. Start registers stats
 * and logging, then builds a dependency graph of initialization steps and runs it. Each completed
 * step advances the progress bar, and the last one triggers EnterGame, which finalizes the user
 * and loads the "PersistedElements" scene. The steps share the config field: LoadRemoteConfig
 * receives it, and FinalizeConfig applies it later, so the graph must keep FinalizeConfig after
 * that step. Loading events are only sent for sessions sampled in Start.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Common;
using Engine;
using Timer = System.Timers.Timer;
using Object = UnityEngine.Object;
using OutOfMemoryException = System.OutOfMemoryException;
using System;
using Talvirio;
using Talvirio.Api;
using UnityEngine;

public class PreLobbyLogic : MonoBehaviour
{
    public static string CONFIG_LOADED_FROM;
    /// <summary>
    /// File name handed to the LoadGameConfig step.
    /// </summary>
    public static string DISK_GAME_BYTES_NAME = "Game.bytes";
    /// <summary>
    /// File name handed to the LoadBundleConfig step.
    /// </summary>
    public static string DISK_BUNDLE_BYTES_NAME = "Bundles.bytes";
    public Camera LoadCam;
    /// <summary>
    /// Set from OnStepCompleted to the fraction of pipeline steps finished so far.
    /// </summary>
    public LoadingBar ProgressBar;

    
    AsyncOperation Async;
    /// <summary>
    /// Shared between steps: the LoadRemoteConfig step is given this instance, and FinalizeConfig
    /// later applies it to the game.
    /// </summary>
    RemoteConfig config = new RemoteConfig();
    /// <summary>
    /// Set at most once per run by DecideIfInitPipelineShouldBeInstrumented; it gates every
    /// LogEvent call in this class.
    /// </summary>
    private bool shouldInstrumentPipeline = false;

    void Awake()
    {
        // Keeps this component alive across Application.LoadLevel, so Update keeps running after
        // EnterGame switches scenes.
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        // Ensure that we are registered before sending anything. Queued
        // events will be sent after the user is set.
        StatsManager.Instance.Init(true);

        Engine.Logger.LogHandlers += Util.LogHandler;
        BundleConfig.CurrentPlatform = Util.GetPromoPlatform();
      
        LoadCam.transparencySortMode = TransparencySortMode.Orthographic;

        // Must run before the first LogEvent below; otherwise a sampled session would drop
        // "loadingStart".
        DecideIfInitPipelineShouldBeInstrumented();

        // Initialize progress bar
        ProgressBar.Value = 0.0f; // Start progress at 0%

        // Start loading.
        InitPipeline pipeline = BuildInitializationPipeline();
        // Subscribed before Run so that steps that finish during Run still reach OnStepCompleted.
        pipeline.OnStepCompleted += OnStepCompleted;
        LogEvent("loadingStart");
        pipeline.Run();
    }

    void Update()
    {
        // Runs every frame for the life of this object, including after the next scene is loaded.
        UserManager.Instance.CheckAndRunDelayedActions();
    }

    private InitPipeline BuildInitializationPipeline()
    {
        UnityRunner tickRunner = UnityRunner.Instance;

        // Always Init Talvirio
        IInitStep initTalvirio = InitLambda.Action("InitTalvirio", StartTalvirio);

        // Even steps
        InitDeviceOrientation initDeviceOrientation = new InitDeviceOrientation();
        InjectJavascriptForWeb injectJavascriptForWeb = new InjectJavascriptForWeb();
        InitPlugins initPlugins = new InitPlugins();
        InitStoreKitManager initStoreKitManager = new InitStoreKitManager();
        IInitStep loadLobbyCards = InitLambda.Action("LoadLobbyCards", LoadLobbyCards);
        LoadGameConfig loadGameConfig = new LoadGameConfig(DISK_GAME_BYTES_NAME);

        // Misc steps.
        LoadUser loadUser = new LoadUser(tickRunner);
        IInitStep authRocketNetwork = InitLambda.Action("AuthRocketNetwork", RocketNetwork.Authenticate);
        IInitStep initNetworkConfig = InitLambda.Action("InitNetworkConfig", NetworkConfig.LoadConfig);
        IInitStep initCrossPromo = InitLambda.Action("InitCrossPromo", CrossPromotionManager.Init);

        // Config steps.
        LoadBundleConfig loadBundleConfig = new LoadBundleConfig(tickRunner, DISK_BUNDLE_BYTES_NAME);
        LoadRemoteConfig loadRemoteConfig = new LoadRemoteConfig(config, tickRunner, 5.0f);
        LoadRemoteSeedConfig loadRemoteSeedConfig = new LoadRemoteSeedConfig(8.0f);
        IInitStep finalizeConfig = InitLambda.Action("FinalizeConfig", FinalizeConfig);

        // Steps without DependsOn have no prerequisites; the others wait for the steps they list.
        // The resulting chain is device orientation, then game config, then user, then everything
        // that needs the user. FinalizeConfig waits for the bundle and remote configs but not for
        // the seed config.
        return InitPipeline.Create((graph) =>
        {
            // Even steps
            graph.AddItem(initTalvirio);
            graph.AddItem(initDeviceOrientation);
            graph.AddItem(injectJavascriptForWeb);
            graph.AddItem(initPlugins);
            graph.AddItem(initStoreKitManager);
            graph.AddItem(loadLobbyCards);

            // Load game config after device orientation
            graph.AddItem(loadGameConfig).DependsOn(initDeviceOrientation);

            // Misc steps.
            graph.AddItem(loadUser).DependsOn(loadGameConfig);
            // Needs both the Talvirio start, which also seeds RocketNetwork from its cache, and a
            // loaded user.
            graph.AddItem(authRocketNetwork).DependsOn(initTalvirio, loadUser);
            graph.AddItem(initNetworkConfig).DependsOn(loadUser);
            graph.AddItem(initCrossPromo).DependsOn(loadUser);

            // Config steps
            graph.AddItem(loadBundleConfig).DependsOn(loadUser);
            graph.AddItem(loadRemoteConfig).DependsOn(loadUser);
            graph.AddItem(loadRemoteSeedConfig).DependsOn(loadUser);
            // Applies the shared config field, so it has to follow LoadRemoteConfig, which fills
            // that field.
            graph.AddItem(finalizeConfig).DependsOn(loadBundleConfig, loadRemoteConfig);
        });
    }

    /// <summary>
    /// Casting both counts to float avoids integer division, which would give 0 until the very end.
    /// For example, 3 of 12 steps gives 0.25.
    /// </summary>
    private void OnStepCompleted(object sender, PipelineStatusArgs e)
    {
        // For now, progress will mean the percent of pipeline steps
        // completed.
        float progress = (float)e.CompletedSteps / (float)e.TotalSteps;
        ProgressBar.Value = progress;
        LogEvent("loadingStep", new Dictionary<string, object> {
            {"stepName", e.CompletedStepName}
        });

        // Check to see if we are done
        bool isDone = e.CompletedSteps == e.TotalSteps;
        // The counts only match on the event for the final step, which is the one that enters the
        // game.
        if (isDone)
        {
            EnterGame();
        }
    }

    private void EnterGame()
    {
        // Check if player needs a send back.
        UserManager.Instance.CheckPlayerLevelFallback();
        StatsManager.Instance.SessionStart();

        // Use the User Creation timestamp to decide if we should set the
        // VerifiedAge flag. This code provides backwards compatibility for
        // the flag.
        User user = UserManager.Instance.User;
        // Users without a recorded install date don't get the flag here.
        if (user.Stats.InstallDate.HasValue)
        {
            // The cast to int below truncates. For example, 1.9 elapsed days becomes 1 and sets
            // the flag, while 0.9 becomes 0 and does not.
            System.TimeSpan elapsedTime = System.DateTime.UtcNow - user.Stats.InstallDate.Value;

            // The flag is set once at least one full day has passed since install.
            if ((int)elapsedTime.TotalDays >= 1)
            {
                user.SetFlag("VerifiedAge");
            }
        }

        LogEvent("loadingFinish");

        // Save new user to disk.
        UserManager.Instance.Save(true);

        PlatformConstants.PurchaseManager.DoGameStartActions();

        // Switches scenes by name; this object survives the switch because Awake called
        // DontDestroyOnLoad.
        Application.LoadLevel("PersistedElements");
    }

    #region Init Steps

    /// <summary>
    /// Runs as a step with no prerequisites. The cached RocketNetwork and NetworkConfig state
    /// loaded here is in place before their authenticate and load steps, which wait for the user.
    /// </summary>
    private static void StartTalvirio()
    {
        TalvirioCore.Start();

        RocketNetwork.InitFromCache();
        NetworkConfig.InitFromCache();
    }

    private static void LoadLobbyCards()
    {
        var lobbyCardsPrefab = Resources.Load("LobbyCards Data/LobbyCards") as GameObject;
        // Stores the sprite collection in a static field of LobbyLogic.
        LobbyLogic.LobbyCardData = lobbyCardsPrefab.GetComponent<tk2dSpriteCollectionData>();
    }

    private void FinalizeConfig()
    {
        config.UpdateGameFromConfig();
        // Runs only after the config has been applied to the game.
        UserManager.Instance.TryPublishBlob();
    }

    #endregion

    #region Pipeline Instrumentation

    private void DecideIfInitPipelineShouldBeInstrumented()
    {
        // Random.value lies between 0 and 1 inclusive, so about one run in a hundred is
        // instrumented and the rest send none of the loading events.
        if (UnityEngine.Random.value <= 0.01f)
        {
            shouldInstrumentPipeline = true;
        }
    }

    private void LogEvent(string eventName)
    {
        // Passes an empty dictionary rather than null for events that have no parameters.
        this.LogEvent(eventName, new Dictionary<string, object>());
    }

    private void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        if (shouldInstrumentPipeline)
        {
            StatsManager.Instance.LogEvent(eventName, parameters);
        }
    }

    #endregion
}
