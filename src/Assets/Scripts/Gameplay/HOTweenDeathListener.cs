/*
 * Destroys the GameObject it is attached to whenever its Die method runs.
 */
using UnityEngine;

public class HOTweenDeathListener : MonoBehaviour
{
    private void Die()
    {
        Destroy(gameObject);
    }
}
