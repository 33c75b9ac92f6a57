using System;
using UnityEngine;

namespace Common
{
	// On phones and tablets the game turns with the device between the two landscape orientations only.
	// Other platforms have a fixed screen: the step completes at once.
	public class InitDeviceOrientation : IInitStep
	{
		public string Name
		{
			get { return "InitDeviceOrientation"; }
		}

		public void Run(Action onComplete)
		{
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.orientation = ScreenOrientation.AutoRotation;
			}

			onComplete();
		}
	}
}
