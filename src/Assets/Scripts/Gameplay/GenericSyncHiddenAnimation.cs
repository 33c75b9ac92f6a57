/*
 * Destroys its GameObject KillTime seconds after Start, using a HOTween sequence as the timer.
 */
using UnityEngine;

public class GenericSyncHiddenAnimation : MonoBehaviour
{
    public float KillTime;
    void Start()
    {
        Holoville.HOTween.Sequence seq = new Holoville.HOTween.Sequence();
        seq.AppendInterval(KillTime);
        seq.AppendCallback(() =>
            {
                Destroy(gameObject);
            });
        seq.Play();
    }
}
