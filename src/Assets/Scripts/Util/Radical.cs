using System;
using UnityEngine;

// Small object and array helpers.
public static class Radical
{
	// Parents the object keeping its local position, rotation and scale.
	public static void SetParent(GameObject child, GameObject parent)
	{
		Transform transform = child.transform;
		Vector3 position = transform.localPosition;
		Quaternion rotation = transform.localRotation;
		Vector3 scale = transform.localScale;

		transform.parent = parent.transform;
		transform.localPosition = position;
		transform.localRotation = rotation;
		transform.localScale = scale;
	}

	public static int IndexOf<T>(T[] array, T value)
	{
		return array == null ? -1 : Array.IndexOf(array, value);
	}
}
