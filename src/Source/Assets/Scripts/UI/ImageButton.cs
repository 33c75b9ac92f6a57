/*
 * Swaps a sprite between two named images as a tk2d UI item is pressed and released, starting on
 * the default image.
 */
using UnityEngine;

public class ImageButton : MonoBehaviour {

    public tk2dUIItem ButtonObject;
    public tk2dSprite ImageSprite;

    public string DefaultImage;
    public string OnDownImage;

    void Start() {
        // Both fields must be assigned before Start runs, since it dereferences each of them.
        ButtonObject.OnRelease += OnRelease;
        ButtonObject.OnDown += OnDown;
        ImageSprite.SetSprite(DefaultImage);
    }

    void OnRelease() {
        ImageSprite.SetSprite(DefaultImage);
    }
    void OnDown() {
        ImageSprite.SetSprite(OnDownImage);
    }

}
