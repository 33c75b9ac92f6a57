using UnityEngine;

// Names the machine to open: made before the machine scene loads, survives the load, and is read by
// SlotLoader (which destroys it once the machine is instantiated) and the machine roots.
public class LoadTarget : MonoBehaviour
{
	public string MachineName;
	public string LoadType;
	public bool IsHighRoller;
	public int Rarity;

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
