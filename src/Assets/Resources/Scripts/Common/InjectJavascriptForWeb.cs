using System;
using UnityEngine;

namespace Common
{
	// In a web page (WebGL) the arrow and space keys must not scroll the page while the game has focus.
	// Other platforms have no page: the step completes at once.
	public class InjectJavascriptForWeb : IInitStep
	{
		private const string PreventPageScroll =
			"window.addEventListener('keydown', function(e) { if ([32, 37, 38, 39, 40].indexOf(e.keyCode) > -1) { e.preventDefault(); } }, false);";

		public string Name
		{
			get { return "InjectJavascriptForWeb"; }
		}

		public void Run(Action onComplete)
		{
			if (Application.platform == RuntimePlatform.WebGLPlayer)
			{
				Application.ExternalEval(PreventPageScroll);
			}

			onComplete();
		}
	}
}
