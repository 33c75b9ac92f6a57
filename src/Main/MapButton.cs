using UnityEngine;

public class MapButton : MonoBehaviour
{


    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Indicates a Clicked event that other objects can handle.
    /// </summary>
    public event System.EventHandler Clicked;

    /// <summary>
    /// Triggers the clicked event for this button
    /// </summary>
    public void RaiseClicked()
    {
        if (Clicked != null)
            Clicked(this, System.EventArgs.Empty);
    }
}
