/*
 * Shows one object from Toggles by index. Setting State activates that entry and deactivates the
 * rest; for example, State 1 with three entries leaves only the second active. Start applies
 * InitialState only if nothing set State earlier.
 */
using UnityEngine;
using Engine;

public class VisibilityToggle : MonoBehaviour
{
    //Since gameobjects cannot be refernced as data, index is outside of views, but used within
    public GameObject[] Toggles;
    public int InitialState = 0;

    private bool StateChanged = false;

    private int CurrentState;
    public int State
    {
        set
        {
            CurrentState = value;
            StateChanged = true;
            if (CurrentState < Toggles.Length)
            {
                for (int i = 0; i < Toggles.Length; ++i)
                {
                    Toggles[i].SetActive(i == CurrentState);
                }
            }
            else
            {
                // An out-of-range index changes no objects, but it is still stored in
                // CurrentState.
                Debug.LogWarning("Visibility Toggle on " + gameObject.name + " exceeded definitions");
            }
        }
    }

    private void Start()
    {
        if (StateChanged == false)
        {
            State = InitialState;
        }
    }
}
