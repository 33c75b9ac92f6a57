/*
 * Fills the Parse application ID and .NET key from the platform config before the base Awake runs
 * with them, keeps the inspector values when no config exists, and sets Initialized in Start.
 */
using UnityEngine;
using Parse;
using Engine;

public class DynamicParseInitializeBehaviour : ParseInitializeBehaviour
{
	public bool Initialized {get; private set;}
	
	public override void Awake () {
		
		ParseConfig config = PlatformConstants.GetConfig<ParseConfig>();
		if(config != null) {
			applicationID = config.ApplicationKey;
			dotnetKey = config.DotNetKey;
		}
		
		base.Awake ();
	}
	
	// Use this for initialization
	void Start ()
	{
		Initialized = true;
	}
}
