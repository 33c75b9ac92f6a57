using System;

namespace Common
{
	// Loads the post-purchase seed config (content server, else the data folder's copy after the timeout,
	// else Resources "SeedConfig") into UserManager.SeedConfig.
	public class LoadRemoteSeedConfig : IInitStep
	{
		private readonly float timeoutSeconds;

		public LoadRemoteSeedConfig(float timeoutSeconds)
		{
			this.timeoutSeconds = timeoutSeconds;
		}

		public string Name
		{
			get { return "LoadRemoteSeedConfig"; }
		}

		public void Run(Action onComplete)
		{
			new RemoteSeedConfig.Request(config =>
			{
				UserManager.Instance.SeedConfig = config;
				onComplete();
			}).Start(timeoutSeconds);
		}
	}
}
