using System;
using System.IO;
using Engine;
using UnityEngine;

namespace Common
{
	// Loads the game config: the copy downloaded to the data folder when it is newer than the app's
	// Resources "Game", else the app's.
	public class LoadGameConfig : IInitStep
	{
		private readonly string fileName;

		public LoadGameConfig(string fileName)
		{
			this.fileName = fileName;
		}

		public string Name
		{
			get { return "LoadGameConfig"; }
		}

		public void Run(Action onComplete)
		{
			byte[] data = ((TextAsset)Resources.Load("Game")).bytes;

			string diskPath = Path.Combine(Application.persistentDataPath, fileName);
			if (File.Exists(diskPath))
			{
				byte[] diskData = File.ReadAllBytes(diskPath);
				if (GameConfig.FindVersionNumber(new MemoryStream(diskData)) > GameConfig.FindVersionNumber(new MemoryStream(data)))
				{
					data = diskData;
				}
			}

			using (var stream = new MemoryStream(data))
			{
				GameConfig.Instance.LoadConfig(stream);
			}

			onComplete();
		}
	}
}
