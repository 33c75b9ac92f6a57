using System;

namespace Common
{
	// StoreKit is Apple's store. This build buys through Google Play (PurchaseManager's payment platform)
	// on every platform, so there is no StoreKit manager to start: the step completes at once.
	public class InitStoreKitManager : IInitStep
	{
		public string Name
		{
			get { return "InitStoreKitManager"; }
		}

		public void Run(Action onComplete)
		{
			onComplete();
		}
	}
}
