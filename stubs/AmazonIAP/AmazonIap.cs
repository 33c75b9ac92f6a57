// Stand-in for the Amazon In-App Purchasing plugin (com.amazon.device.iap.cpt): only the response
// types the game's AmazonPaymentPlatform names; the game makes no Amazon calls, so nothing is paid.
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
	public class GetProductDataResponse
	{
		public string Status { get; set; }

		public Dictionary<string, ProductData> ProductDataMap { get; set; }
	}

	public class ProductData
	{
	}

	public class PurchaseResponse
	{
	}

	public class GetPurchaseUpdatesResponse
	{
	}

	public class PurchaseReceipt
	{
		public string ReceiptId { get; set; }
	}
}
