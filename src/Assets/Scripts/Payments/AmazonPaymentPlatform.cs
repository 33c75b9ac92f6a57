using System;
using System.Collections;
using System.Collections.Generic;
using com.amazon.device.iap.cpt;

namespace Assets.Payments
{
    public class AmazonPaymentPlatform : PaymentPlatform
    {
        public AmazonPaymentPlatform()
        {
            this.OpenAttempts = new List<PurchaseAttempt>();
        }

        private List<PurchaseAttempt> OpenAttempts { get; set; }
        private String UserID { get; set; }

        private static Boolean ExperimentsLoaded = false;

        public override void InitPackages(String[] packageIds)
        {
            // obsolete, initialized automatically from our IAP menu listing
            UnityEngine.Debug.Log("Initializing packages: [" + String.Join(", ", packageIds) + "]");
            this.DidInit = true;
            return;
        }

        public override void DoGameStartActions()
        {
            // null in the derived version
            return;
        }

        // Called once both the AmazonIAPManager is finished and the GetProductData response has been gotten back
        private void CheckIfReadyToConsumeLeftoverItems()
        {
            if (this.DidInit && ExperimentsLoaded)
            {
                // leftover purchases no longer need handling
            }
        }

        private void ConsumeLeftoverItems(GetPurchaseUpdatesResponse response)
        {
            // obsolete, entitlements are paid for only once, so there are no leftover purchases to consume
            return;
        }

        public override void Purchase(PurchaseAttempt attempt)
        {
            // obsolete, all IAP purchases are now done through the IAP menu and then onwards to the Amazon prompt
            return;
        }

        private void Amazon_purchaseResponseEvent(PurchaseResponse response)
        {
            // obsolete, IAP purchases are now all handled through the web IAP push url
            return;
        }

        private void Amazon_getProductDataResponseEvent(GetProductDataResponse response)
        {
            UnityEngine.Debug.Log("Received Amazon purchase data - status: " + response.Status + " - # items:  " + (response.ProductDataMap != null ? response.ProductDataMap.Count : 0));

            if (response.Status.ToLower() != "successful" || response.ProductDataMap == null || response.ProductDataMap.Count == 0)
            {
                UnityEngine.Debug.Log("Received null / empty IAP back from GetProductData; retrying...");
                UnityRunner.Instance.StartCoroutine(RetryInitPackages());
            }
            else
            {
                // we don't have a designated initialization step so don't really care to check if initialized
                // yet or not, just adjust what you need to and be done with it
                this.CheckIfReadyToConsumeLeftoverItems();
            }
        }

        private void HandleUnknownAmazonPurchase(PurchaseReceipt receipt)
        {
            // obsolete, all purchases are wanted from an IAP push_url response
            return;
        }

        private IEnumerator VerifyAmazonPurchase(PurchaseReceipt receipt, PurchaseAttempt attempt)
        {
            String receiptID = (receipt != null && !String.IsNullOrEmpty(receipt.ReceiptId)) ? receipt.ReceiptId : "none";

            // receipt verification is not performed
            yield return null;
        }
    }
}
