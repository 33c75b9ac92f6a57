using UnityEngine;

/// <summary>
/// A lobby card that opens a machine, possibly one that must be downloaded first.
/// </summary>
public class DownloadableLobbyCard : MonoBehaviour
{
	public string MachineName;
	public int MachineLevel;

	/// <summary>
	/// Shown on the card while the lobby downloads its machine.
	/// </summary>
	public LoadingBar DownloadProgressBar;
}
