/*
 * Drives Google Play purchases through the IAP plugin and reconciles them with a server check and
 * with items the store still holds unconsumed. InitPackages sets up the plugin once per process,
 * then requests product data whose callback, ReceiveIAPProducts, lets the base mark readiness and
 * starts a 10-second polling loop of throttled re-initialization. Purchase queues each attempt and
 * records its SKU as potentially unconsumed; the plugin's awaiting-verification event pairs the
 * oldest queued attempt with the receipt and sends both to VerifyAndroidPurchase. Leftover
 * consumption runs only once product data has arrived and DoGameStartActions has run, triggered by
 * whichever happens last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;

namespace Assets.Payments
{
    public class GooglePaymentPlatform : PaymentPlatform
    {
        /// <summary>
        /// Static, so it is set by any instance's DoGameStartActions and shared by all instances;
        /// it is one of the two gates checked by CheckIfReadyToConsumeLeftoverItems.
        /// </summary>
        private static bool ExperimentsLoaded = false;

        /// <summary>
        /// Lets ConsumeLeftoverItems run once per InitPackages call: cleared when consumption
        /// starts and set again by each InitPackages.
        /// </summary>
        private bool m_canConsume = true;
        /// <summary>
        /// Ensures only one PollInitPackages loop is started per instance, however many product
        /// callbacks arrive.
        /// </summary>
        private bool m_pollingStarted;
        /// <summary>
        /// Static so that repeated InitPackages calls, including retries, do not subscribe the
        /// verification handler again; each extra subscription would dequeue another attempt for
        /// the same receipt.
        /// </summary>
        private static bool didInitConfig;

        /// <summary>
        /// FIFO of attempts waiting for the plugin's verification event; receipts are paired with
        /// attempts purely by order, not by product id.
        /// </summary>
        private Queue<PurchaseAttempt> RecentAttempts { get; set; }

        public GooglePaymentPlatform()
        {
            RecentAttempts = new Queue<PurchaseAttempt>();
        }

        public override void ReceiveIAPProducts(List<IAPProduct> products)
        {
            base.ReceiveIAPProducts(products);

            if (products != null)
            {
                // The base sets DidInit only for a non-empty list, so an empty but non-null list
                // still reaches here, and consumption keeps waiting on DidInit.
                CheckIfReadyToConsumeLeftoverItems();

                if (!m_pollingStarted)
                {
                    UnityRunner.Instance.StartCoroutine(PollInitPackages());
                    m_pollingStarted = true;
                }
            }
        }

        public override void DoGameStartActions()
        {
            ExperimentsLoaded = true;
            CheckIfReadyToConsumeLeftoverItems();
        }

        public void CheckIfReadyToConsumeLeftoverItems()
        {
            if (DidInit && ExperimentsLoaded)
            {
                ConsumeLeftoverItems();
            }
        }

        public override void InitPackages(string[] packageIds)
        {
            Debug.Log("Initializing packages: [" + string.Join(", ", packageIds) + "]");

            if (!didInitConfig)
            {
                // Without a registered Google config the plugin is not given a store key, but the
                // event subscription and the product request below still run.
                GooglePaymentConfig config = PlatformConstants.GetConfig<GooglePaymentConfig>();
                if (config != null)
                {
                    IAP.init(config.StoreKey);
                }
                GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += GoogleIABManager_purchaseCompleteAwaitingVerificationEvent;
                didInitConfig = true;
            }
            
            // Re-arms leftover consumption, so each re-initialization can reconcile leftover items
            // again.
            m_canConsume = true;
            // The product ids are passed as both id lists; the callback goes to
            // ReceiveIAPProducts, which retries on a null or empty result.
            IAP.requestProductData(packageIds, packageIds, ReceiveIAPProducts);
        }

        /// <summary>
        /// Never ends once started: every 10 seconds it asks for a base retry, which does nothing
        /// if a retry is already waiting and keeps retries at least 5 seconds apart.
        /// </summary>
        public IEnumerator PollInitPackages()
        {
            while (true)
            {
                yield return new WaitForSeconds(10);
                Debug.Log("Polling packages...");
                UnityRunner.Instance.StartCoroutine(RetryInitPackages());
            }
        }

        public override void Purchase(PurchaseAttempt attempt)
        {
            // Queued before the store call so that an awaiting-verification event for this
            // purchase has an attempt to dequeue.
            RecentAttempts.Enqueue(attempt);

            List<Engine.Resource> resourceGrants = attempt.Package.CalculateAllResourcesGranted();
            string pkgId = attempt.Package.PlatformId;
            // Dictionary.Add throws on an existing key, so any older record for this SKU is
            // removed first. The snapshot of name, price and grants lets ConsumeLeftoverItems
            // grant the same contents if this callback never reports success.
            if (UserManager.Instance.User.PotentiallyUnconsumedSkus.ContainsKey(pkgId))
            {
                UserManager.Instance.User.PotentiallyUnconsumedSkus.Remove(pkgId);
            }
            UserManager.Instance.User.PotentiallyUnconsumedSkus.Add(pkgId, new LeftOverPurchase
            {
                Name = attempt.Package.Name,
                Price = attempt.Package.Price,
                ResourceGrants = resourceGrants
            });

            // Read once, before the store call, so the callback uses the mode in effect when the
            // purchase began; in strict mode the grant comes only from a matching server
            // verification.
            bool strictMode = UserManager.Instance.StrictPurchaseGranting();

            IAP.purchaseConsumableProduct(pkgId, (bool success, IAP.TransactionResult transactionResult, string error) =>
            {
                if (success)
                {
                    if (!strictMode)
                    {
                        attempt.TriggerComplete();
                    }

                    // Success clears the record, so ConsumeLeftoverItems will not use this
                    // snapshot for the SKU.
                    if (UserManager.Instance.User.PotentiallyUnconsumedSkus.ContainsKey(pkgId))
                    {
                        UserManager.Instance.User.PotentiallyUnconsumedSkus.Remove(pkgId);
                    }
                }
                else
                {
                    attempt.TriggerError(error);
                    // Queue has no removal by value, so it is rebuilt without this attempt,
                    // keeping the order of the rest for FIFO pairing.
                    RecentAttempts = new Queue<PurchaseAttempt>(RecentAttempts.Where(a => a != attempt));

                    UnityRunner.Instance.StartCoroutine(RetryInitPackages());
                }
            });
        }

        /// <summary>
        /// Reconciles purchases the store still reports as owned. For each item, the snapshot saved
        /// by Purchase is used ahead of the current catalog entry, so a leftover grants what was
        /// bought even if the package has changed since. Every item is consumed, and a new attempt
        /// is completed only when strict mode is off.
        /// </summary>
        private void ConsumeLeftoverItems()
        {
            if (!m_canConsume)
            {
                return;
            }
            // Cleared before the loop so later triggers from ReceiveIAPProducts or
            // DoGameStartActions skip until InitPackages re-arms it.
            m_canConsume = false;
            
            User user = UserManager.Instance.User;
            foreach (GooglePurchase item in IAP.androidPurchasedItems)
            {
                PurchasePackage pkg;
                if (user.PotentiallyUnconsumedSkus.ContainsKey(item.productId))
                {
                    LeftOverPurchase leftOverPurchase = user.PotentiallyUnconsumedSkus[item.productId];
                    pkg = PurchasePackageFactory.BuildLeftOverPackage(leftOverPurchase.Name, item.productId, leftOverPurchase.Price, leftOverPurchase.ResourceGrants);
                    user.PotentiallyUnconsumedSkus.Remove(item.productId);
                }
                else
                {
                    pkg = PlatformConstants.PurchaseManager.GetPackageByPlatformId(item.productId);
                }

                if (pkg == null)
                {
                    // Copied into a local so the callback reads this item's id even under C#
                    // versions where the foreach variable is shared across iterations.
                    GooglePurchase consumeProduct = item;
                    IAP.consumeProduct(consumeProduct.productId, (bool success, IAP.TransactionResult transactionResult, string error) =>
                    {
                        string errorMessage = "Could not find package for " + consumeProduct.productId + " but consuming it anyways to clear the queue.";
                        // An experiment value of 1 downgrades the message to a plain log.
                        if (UserManager.Instance.GetExperiment("DisablePackageClearError") == 1)
                        {
                            Debug.Log(errorMessage);
                        }
                        else
                        {
                            Debug.LogError(errorMessage);
                        }
                    });
                    continue;
                }

                IAP.consumeProduct(pkg.PlatformId, (bool success, IAP.TransactionResult transactionResult, string error) =>
                {
                    if (success)
                    {
                        Debug.Log("Consumed product after-the-fact successfully: " + transactionResult.ProductId);
                    }
                    else
                    {
                        Debug.Log("Failed to consume product after-the-fact successfully: " + pkg.PlatformId + " " + error);
                    }
                });

                // Source "LeftOver" marks these grants apart from attempts made through Purchase;
                // this attempt is never queued, so it never reaches VerifyAndroidPurchase.
                PurchaseAttempt attempt = new PurchaseAttempt { Package = pkg, Source = "LeftOver", Detail = string.Empty };
                
                if (!UserManager.Instance.StrictPurchaseGranting()) // Leftover grant for successful purchase when strict mode is off
                {
                    attempt.TriggerComplete();
                }
            }
        }

        private void GoogleIABManager_purchaseCompleteAwaitingVerificationEvent(string data, string signature)
        {
            // Each receipt takes the oldest queued attempt; when the queue is empty, the receipt
            // is dropped without verification.
            if (RecentAttempts != null && RecentAttempts.Count > 0)
            {
                UnityRunner.Instance.StartCoroutine(VerifyAndroidPurchase(data, signature, RecentAttempts.Dequeue()));
            }
        }

        /// <summary>
        /// Posts the receipt data, signature, product id and app prefix to the validator; a
        /// response body equal to the product id counts as valid.
        /// </summary>
        private IEnumerator VerifyAndroidPurchase(string data, string signature, PurchaseAttempt attempt)
        {
            WWWForm formData = new WWWForm();
            formData.AddField("data", data);
            formData.AddField("signature", signature);
            formData.AddField("product", attempt.Package.PlatformId);
            formData.AddField("app", PlatformConstants.APP_PREFIX);
            WWW verificationEndpoint = new WWW("http://payments.example/androidReceiptValidator.php", formData);

            yield return verificationEndpoint;

            PurchasePackage package = attempt.Package;

            if (package != null)
            {
                double quantity = package.GetGrantValue("Credits");
                double vipPoints = package.GetGrantValue("VIPPoints");

                // Network or HTTP error: tracked as Unknown, nothing is granted and the purchase
                // is not marked invalid.
                if (!string.IsNullOrEmpty(verificationEndpoint.error))
                {
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Unknown, attempt);
                }
                else
                {
                    // Only strict mode grants here. Without strict mode the purchase callback has
                    // already completed the attempt, and this result affects only tracking and the
                    // invalid-purchase mark.
                    if (UserManager.Instance.StrictPurchaseGranting() && verificationEndpoint.text == package.PlatformId)
                    {
                        attempt.TriggerComplete();
                    }

                    if (verificationEndpoint.text != attempt.Package.PlatformId)
                    {
                        UserManager.Instance.MarkInvalidPurchase();
                    }

                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, verificationEndpoint.text != package.PlatformId ? PurchaseVerificationResult.Fake : PurchaseVerificationResult.Real, attempt);
                }
            }
            else
            {
                Debug.LogError("Could not track payment verification; can't convert package to valid CreditPackage object.");
            }
        }
    }
}
