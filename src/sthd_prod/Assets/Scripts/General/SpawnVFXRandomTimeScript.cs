/*
 * Cycles a VFX object on and off. It waits a random time between minTime and maxTime, then shows
 * the object for VFXDuration seconds, then hides it. It then picks a new wait and, if any bound is
 * non-zero, a new random x and y.
 */
using UnityEngine;
using Engine;
using Engine.Util;

public class SpawnVFXRandomTimeScript : MonoBehaviour {
    public GameObject VFX;
    public float minX = 0.0f;
    public float maxX = 0.0f;
    public float minY = 0.0f;
    public float maxY = 0.0f;
    public float minTime;
    public float maxTime;
    public float VFXDuration;
    private float time = 0.0f;
    private float spawnTime;

    /// <summary>
    /// This flag is true while the object is hidden, so the next timeout shows it.
    /// </summary>
    private bool Activated = true;

    void Start () {
        SetRandomTime ();

        MaybeSetRandomPos ();
        
        // Starting at minTime shortens only the first wait. For example, minTime 2 and a drawn 3.5
        // show the object after 1.5 seconds; later waits count from zero.
        time = minTime;
    }
    
    void Update () 
    {
        time += Time.deltaTime;
        if( time >= spawnTime )
        {
            if(Activated)
            {
                ActivateObject();
                SetClearTime();
            }
            else
            {
                DeActivateObject();
                SetRandomTime ();
                MaybeSetRandomPos();
            }
        }
    }

    private void ActivateObject()
    {
        if( VFX != null )
        {
            time = 0;
            VFX.SetActive(true);
            Activated = false;
        }
    }

    private void DeActivateObject()
    {
        if( VFX != null )
        {
            time = 0;
            VFX.SetActive(false);
            Activated = true;
        }
    }

    private void SetRandomTime()
    {
        spawnTime = Random.Range(minTime, maxTime);
    }

    private void MaybeSetRandomPos()
    {
        // When all four bounds are zero, no range is set and the position is kept; z is always
        // preserved.
        bool shouldSetRandomPos = (minX != 0.0f || maxX != 0.0f || minY != 0.0f || maxY != 0.0f);

        if(shouldSetRandomPos)
        {
            float randomX = Random.Range(minX, maxX);
            float randomY = Random.Range(minY, maxY);
            VFX.transform.position = new Vector3(randomX, randomY, VFX.transform.position.z);
        }
    }

    private void SetClearTime()
    {
        spawnTime = VFXDuration;
    }

    
}
