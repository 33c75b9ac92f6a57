// Stand-in for 2D Toolkit (tk2d): the UI manager (created on first use, kept across scene loads) and
// the tk2d camera settings.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager s_Instance;

	public Camera UICamera { get; set; }

	public static tk2dUIManager Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<tk2dUIManager>();
			}
			if (s_Instance == null)
			{
				GameObject go = new GameObject("tk2dUIManager");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<tk2dUIManager>();
			}
			return s_Instance;
		}
	}
}

public class tk2dCamera : MonoBehaviour
{
	public int nativeResolutionWidth = 960;

	public tk2dCameraSettings CameraSettings { get; } = new tk2dCameraSettings();

	public Vector2 TargetResolution
	{
		get { return new Vector2(Screen.width, Screen.height); }
	}
}

public class tk2dCameraSettings
{
	public float orthographicSize = 10;
}
