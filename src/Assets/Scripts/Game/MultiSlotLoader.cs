/*
 * Loads a multi-machine slot scene for the static TargetMachine. Start reads and checks the
 * "<TargetMachine>Config" JSON resource. A coroutine then loads the "<TargetMachine>Machine"
 * prefab asynchronously, along with one "_config_new" resource for each distinct machine name. It
 * builds one SingleLineSlotMachine per listed name and wires them into a new MultiGameLogic on an
 * instantiated MultiSlotView. The LoadingBar advances through these phases, and any failure logs
 * an error and returns to the LobbyLoader scene.
 */
using Engine;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class MultiSlotLoader : MonoBehaviour
{
    public LoadingBar LoadingBar;

    /// <summary>
    /// Keyed by machine name and filled once per distinct name, so names repeated in the config
    /// share one SingleLineSlotConfig object.
    /// </summary>
    private Dictionary<String, SingleLineSlotConfig> SlotConfigMap = new Dictionary<String, SingleLineSlotConfig>();
    private MultiMachineConfig MultiMachineConfig { get; set; }
    /// <summary>
    /// Static, so it must be set before this component's Start runs; it is the prefix for both the
    /// multi-machine config and prefab resource names.
    /// </summary>
    public static String TargetMachine { get; set; }

    private void Start()
    {
        StatsManager.Instance.QuickEvent("MachineLoad_Started");
        this.LoadingBar.Value = 0f;

        // Attempt to read and deserialize the MultiMachineConfig
        try
        {
            // Each check below throws, so a single catch does the logging and the return to the
            // lobby; LoadMachines starts only when every check passes.
            if (String.IsNullOrEmpty(TargetMachine))
            {
                throw new Exception("Invalid TargetMachine");
            }

            String resourceName = TargetMachine + "Config";
            TextAsset configData = Resources.Load<TextAsset>(resourceName);
            if (configData == null || String.IsNullOrEmpty(configData.text))
            {
                throw new Exception("Bad Resource Name: " + resourceName);
            }

            this.MultiMachineConfig = JsonConvert.DeserializeObject<MultiMachineConfig>(configData.text);
            if (this.MultiMachineConfig == null)
            {
                throw new NullReferenceException("Deserialized " + resourceName + " to null");
            }

            if (this.MultiMachineConfig.GetMachineNames().Length <= 0)
            {
                throw new Exception("No machines defined");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load and parse MultiMachineConfig: " + e.Message);
            Application.LoadLevel("LobbyLoader");
            return;
        }
        
        StartCoroutine(this.LoadMachines());
    }

    private IEnumerator LoadMachines()
    {
        String[] machineNames = this.MultiMachineConfig.GetMachineNames();
        Int32 machinesToLoad = machineNames.Length;
        // One bar segment goes to the prefab, one per listed machine to config loading, and one
        // per listed machine to creation; with 3 names that makes 7 segments of about 0.143 each.
        Int32 loadingSegments = machinesToLoad * 2 + 1;
        Single segmentSize = 1f / loadingSegments;

        ResourceRequest request = null;

        // Load the desired SlotLogic prefab (which has a SlotView)
        String machinePrefabName = TargetMachine + "Machine";
        request = Resources.LoadAsync<GameObject>(machinePrefabName);
        while (!request.isDone)
        {
            this.LoadingBar.Value = (segmentSize * request.progress);
            yield return null;
        }
        if (request.asset == null)
        {
            Debug.LogError("Failed to load machine prefab " + machinePrefabName);
            Application.LoadLevel("LobbyLoader");
            yield break;
        }
        GameObject machinePrefab = request.asset as GameObject;

        this.LoadingBar.Value = segmentSize;

        // Load each machine's slot config
        String[] uniqueMachines = machineNames.Distinct().ToArray();
        // Configs are loaded per distinct name, so a name listed twice is read only once, and this
        // phase then fills fewer segments than were reserved for it.
        for (Int32 i = 0; i < uniqueMachines.Length; ++i)
        {
            String machineName = uniqueMachines[i];
            
            // Load config data
            String configName = machineName + "_config_new";
            request = Resources.LoadAsync(configName);
            while (!request.isDone)
            {
                // Segment i + 1 fills with the request's progress, because segment 0 was used by
                // the prefab load.
                this.LoadingBar.Value = (i + 1) * segmentSize + (segmentSize * request.progress);
                yield return null;
            }
            if (request.asset == null)
            {
                Debug.LogError("Failed to load machine config: " + configName);
                Application.LoadLevel("LobbyLoader");
                yield break;
            }
            TextAsset textAsset = (TextAsset)request.asset;
            using (MemoryStream stream = new MemoryStream(textAsset.bytes))
            {
                SingleLineSlotConfig config = new SingleLineSlotConfig(stream);
                this.SlotConfigMap[machineName] = config;
                // Setting the flag after storing still reaches the mapped entry, because the map
                // holds this same config object.
                config.AllowDuplicateResultsForLosses = true; 
            }
        }

        // Now create all the machines
        List<SingleLineSlotMachine> machines = new List<SingleLineSlotMachine>();
        // Walks the full list, duplicates included, so each listed name gets its own machine in
        // config order; every lookup succeeds because each distinct name was stored above.
        foreach (String machineName in machineNames)
        {
            Debug.Log("Creating Machine: " + machineName);
            machines.Add(new SingleLineSlotMachine(this.SlotConfigMap[machineName], null));
            // Creation starts after the prefab and config segments; with 3 machines the third step
            // gives (3 + 1 + 3) / 7 = 1.
            this.LoadingBar.Value = (machinesToLoad + 1) * segmentSize + (machines.Count * segmentSize);
            yield return null;
        }

        // Create the actual SlotView
        MultiSlotView slotView = GameObject.Instantiate(machinePrefab.GetComponent<MultiSlotView>()) as MultiSlotView;
        // The prefab must carry a MultiSlotView component for the multi-machine view to be
        // created.
        if (slotView == null)
        {
            Debug.LogError("Failed to instantiate MultiSlotView in multi-machine prefab: " + machinePrefabName);
            Application.LoadLevel("LobbyLoader");
            yield break;
        }

        // Get the UI
        UILogic UI = FindObjectOfType(typeof(UILogic)) as UILogic;

        // Create the game logic
        slotView.GameLogic = new MultiGameLogic(this.MultiMachineConfig, machines, UI);

        // Quick pause
        yield return new WaitForEndOfFrame();

        // Loading is done, disable ourselves
        this.gameObject.SetActive(false);

        // Reports entry into the machine only after the view, the logic and the UI have been
        // connected.
        ChallengeManager.Instance.OnEnterMachine(TargetMachine);

        yield return null;
    }
}
