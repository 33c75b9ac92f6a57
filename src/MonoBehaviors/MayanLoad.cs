/*
 * Loads a level additively behind a loading screen and shows progress while it loads. Once loading
 * is done, a continue button appears, which clears the modal UI and removes this loader.
 */
using System.Collections;
using UnityEngine;

public class MayanLoad : MonoBehaviour
{
	public Camera LoadingCamera;
	public GameObject Content;
	public int LevelToLoad;

	public tk2dUIProgressBar Progress;
	public tk2dUIItem ContinueButton;
	public Material BGOverride;

	public GameObject BG;

	AsyncOperation async;
	bool registered;
	IEnumerator Start()
	{
		ContinueButton.gameObject.SetActive(false);

		// The additive load keeps this loading scene alive while the level comes in.
		async = Application.LoadLevelAdditiveAsync(LevelToLoad);

		yield return async;

		Debug.Log("Loaded");
		ContinueButton.gameObject.SetActive(true);


		ContinueButton.OnClick += ContinueButton_OnClick;
		Progress.gameObject.SetActive(false);
	}

	private void ContinueButton_OnClick()
	{
		Debug.Log("Destroying!");
		GameLogic logic = (GameLogic)FindObjectOfType(typeof(GameLogic));
		logic.UI.Modal = ModalMode.Off;
		// The flag stops a second click from destroying the object and sending the reminder again.
		if(registered == false)
		{
			Destroy(this.gameObject);
			registered = true;
            logic.LoadingBetReminder();
		}
        
        Content.SetActive(false);
	}

	void Update()
	{
		if (async != null && async.progress < 1.0f)
        {
            Progress.Value = async.progress;
        }
	}
}
