/*
 * Base for store-specific payment platforms: it holds the initialized flag, handles the
 * product-data callback and throttles retries of package initialization through the purchase
 * manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using System;

namespace Assets.Payments
{
    public abstract class PaymentPlatform
    {
        /// <summary>
        /// Stops a second RetryInitPackages coroutine from waiting alongside the first; calls made
        /// during the wait end at once.
        /// </summary>
        protected bool m_isAlreadyRetrying = false;
        /// <summary>
        /// Starts at MinValue so the first retry passes the 5-second wait immediately.
        /// </summary>
        protected DateTime m_lastRetryInitTime = DateTime.MinValue;

        public bool DidInit { get; protected set; }
        public bool forceBadReceiptDebugFlag { get; set; }

        protected PaymentPlatform() { }

        public virtual void ReceiveIAPProducts(List<IAPProduct> products)
        {
            if (products == null || products.Count == 0)
            {
                Debug.Log("Received null / empty IAP back from requestProductData; retrying...");
                UnityRunner.Instance.StartCoroutine(RetryInitPackages());
            }
            else
            {
                Debug.Log("Successfully received: " + products.Count + " packages from requestProductData.");
                DidInit = true;
            }
        }

        public IEnumerator RetryInitPackages()
        {
            if (!m_isAlreadyRetrying)
            {
                m_isAlreadyRetrying = true;
                // Example: last retry at t=10 s and a call at t=12 s waits until t=15 s, then
                // retries.
                yield return new WaitWhile(() => (DateTime.Now - m_lastRetryInitTime).TotalSeconds < 5); 
                m_lastRetryInitTime = DateTime.Now;
                PlatformConstants.PurchaseManager.RetryInitPackages();
                m_isAlreadyRetrying = false;
            }
        }

        public abstract void InitPackages(string[] packageIds);

        public abstract void DoGameStartActions();

        public abstract void Purchase(PurchaseAttempt attempt);
    }
}
