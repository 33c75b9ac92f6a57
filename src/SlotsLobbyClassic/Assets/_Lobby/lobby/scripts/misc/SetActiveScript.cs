/*
 * Sets Target active or inactive after waiting WaitSeconds, doing nothing if Target is unset.
 */
using UnityEngine;
using System.Collections;

public class SetActiveScript : MonoBehaviour
{
	public GameObject Target;
	public float WaitSeconds;
	public bool IsActive;
	
	// Use this for initialization
	IEnumerator Start ()
	{
		yield return new WaitForSeconds(WaitSeconds);

		if(Target != null)
			Target.SetActive(IsActive);
	}
}
