/*
 * Loads, instantiates and wires up the machine-specific reward prefab that serves as this dialog's
 * content. Init builds the prefab name from the config and the user's economy and experiment
 * state, then loads it from the latest slot bundle or from Resources. It adjusts masks, fills the
 * first info panel and logs a view event. Close logs a matching close event using the source and
 * config stored by Init, so Init must run first.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine;

public class IndividualMachineInfoDialog : DialogView 
{
	public static string INFO_BUTTON = "infoButton";
	public static string AUTO_POP = "autoPop";
	public static string ACHIEVEMENT_BUTTON = "achievementButton";
	
	public tk2dUIItem PlayButton;

	private string Source;
	private SlotConfig Config;

	public event System.Action OnPlayClicked;

	void Start() {
	}

	public void Init (SlotConfig config, string source) {
		string prefabName = config.Name + "_reward";
		Source = source;
		Config = config;

		if (!(config is SingleLineSlotConfig)) {
			// Configs that are not SingleLineSlotConfig use the "_physical" variant of the prefab.
			prefabName += "_physical";
		}

		// When the economy status is off and the machine has several variants, a positive
		// experiment value is appended, e.g. "Foo_reward3".
		if (UserManager.Instance.GetDDEconStatus() == DDEconStatus.Off && config.MachineVariants > 1 ) {                            // Variant code. Experiment isn't on anymore. See what version clients saw.
			int exp = UserManager.Instance.GetExperiment("Machine" + config.Name);
			if (exp > 0) {
				prefabName=prefabName+exp;
			} 
		}              

		GameObject prefab = null; 

        if (UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off ) {// DDEcon equipment
		    // With the economy on, the name with a "1" suffix is tried first, then the plain name.
		    prefab = (SlotLoader.LatestLoader != null) ? SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(prefabName+"1") : Resources.Load(prefabName+"1") as GameObject;
		    if (prefab == null) {
			    prefab = (SlotLoader.LatestLoader != null) ? SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(prefabName) : Resources.Load (prefabName) as GameObject;
		    }
		} else {																// simple
            prefab = (SlotLoader.LatestLoader != null) ? SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(prefabName) : Resources.Load(prefabName) as GameObject;
		}
			
		// A missing prefab is reported by throwing, so callers of Init must expect this exception.
		if (prefab == null) {
			throw new System.NullReferenceException("Could not load prefab: " + prefabName + ".prefab to show the machine info dialog");
		}
        
		prefab = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		prefab.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
		Radical.SetParent(prefab, gameObject);
		
		tk2dUIItem[] playButtons = prefab.GetComponentsInChildren<tk2dUIItem>();
		// The first tk2dUIItem found under the prefab is taken as the play button.
		PlayButton = playButtons[0];
		PlayButton.OnClick += Close;

		tk2dUIMask[] masks = prefab.GetComponentsInChildren<tk2dUIMask>();
		
		for (int i = 0; i < masks.Length; i++) {
			tk2dUIMask mask = masks[i];
			if (mask != null && mask.gameObject != null && mask.gameObject.transform != null) {
				Vector3 loc = mask.gameObject.transform.localPosition;
				// Each mask is moved to z = -10, given depth 35 and rebuilt so the new values take
				// effect.
				loc.z = -10;
				mask.gameObject.transform.localPosition = loc;
				mask.depth = 35;
				mask.Build ();
			}
		}
		
		// Only components on the prefab's root object are searched, and only the first one is
		// initialised.
		IndividualMachineInfoPanel[] panelComponents = prefab.GetComponents<IndividualMachineInfoPanel>();
		if (panelComponents != null && panelComponents.Length > 0) {	//assume we only have one
			IndividualMachineInfoPanel info = panelComponents[0];
			info.Init(config);
		}
		
		StatsManager.Instance.LogEvent ("individualMachineInfoDialogView", new Dictionary<string, object>() { { "source", Source }, {"machine", Config.Name} } );
	}
	
	public override void Close() {
		StatsManager.Instance.LogEvent ("individualMachineInfoDialogClose", new Dictionary<string, object>() { { "source", Source }, {"machine", Config.Name} } );
		base.Close();
		
		if (OnPlayClicked != null) {
			OnPlayClicked();
		}
	}
}
