// Stand-in for the Prime31-style Google Play billing plugin (IAP, IAPProduct, GooglePurchase,
// GoogleIABManager). It answers unpaid: the products asked for are listed, and every purchase fails as
// cancelled by the user, on the next frame. Only a test's call to IAP.SucceedNextPurchase() makes the
// next purchase succeed: the product is owned at once and, on the next frame, reported for verification and
// consumed; a game that ends before then finds it among androidPurchasedItems at its next start.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;
using UnityEngine;

public static class IAP
{
	public class TransactionResult
	{
		public string ProductId { get; internal set; }
	}

	public static readonly List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();

	static bool s_SucceedNextPurchase;

	public static void SucceedNextPurchase()
	{
		s_SucceedNextPurchase = true;
	}

	public static void init(string androidPublicKey)
	{
		Debug.Log("IAP: billing initialised (stand-in, unpaid)");
	}

	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		List<IAPProduct> products = androidSkus.Select(sku => new IAPProduct()).ToList();
		NextFrame.Post(() => completionHandler(products));
	}

	public static void purchaseConsumableProduct(string productId, Action<bool, TransactionResult, string> completionHandler)
	{
		bool succeed = s_SucceedNextPurchase;
		s_SucceedNextPurchase = false;
		TransactionResult result = new TransactionResult { ProductId = productId };
		GooglePurchase owned = succeed ? new GooglePurchase { productId = productId } : null;
		if (owned != null)
		{
			androidPurchasedItems.Add(owned);
		}
		NextFrame.Post(() =>
		{
			if (!succeed)
			{
				completionHandler(false, result, "User canceled");
				return;
			}
			androidPurchasedItems.Remove(owned);
			string data = "{\"productId\":\"" + productId + "\",\"orderId\":\"" + Guid.NewGuid().ToString("N") + "\",\"purchaseState\":0}";
			GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(data, "");
			completionHandler(true, result, null);
		});
	}

	public static void consumeProduct(string productId, Action<bool, TransactionResult, string> completionHandler)
	{
		GooglePurchase owned = androidPurchasedItems.FirstOrDefault(p => p.productId == productId);
		if (owned != null)
		{
			androidPurchasedItems.Remove(owned);
		}
		TransactionResult result = new TransactionResult { ProductId = productId };
		NextFrame.Post(() => completionHandler(owned != null, result, owned != null ? null : "Item not owned"));
	}
}

public class IAPProduct
{
}

public class GooglePurchase
{
	public string productId;
}

public static class GoogleIABManager
{
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;

	internal static void RaisePurchaseCompleteAwaitingVerification(string data, string signature)
	{
		if (purchaseCompleteAwaitingVerificationEvent != null)
		{
			purchaseCompleteAwaitingVerificationEvent(data, signature);
		}
	}
}
