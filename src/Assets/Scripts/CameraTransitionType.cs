using UnityEngine;

// Names the camera move of a transition prefab ("FlyUp" for the high roller room).
public class CameraTransitionType : MonoBehaviour
{
	public string TransitionType;
}
