/*
 * Verifies App Store receipts against a server and, in strict mode, completes the matching pending
 * purchase. InitPackages marks the platform ready at once without requesting product data.
 * VerifyiOSPurchase waits for the validator response, then takes and removes the first pending
 * attempt with the same product id. A request error and a reply other than the product id both
 * mark the purchase invalid, and only a matching reply grants.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;

namespace Assets.Payments
{
    public class IOSPaymentPlatform : PaymentPlatform
    {
        /// <summary>
        /// Pending attempts are matched by product id, not by order; a receipt with no matching
        /// attempt is ignored.
        /// </summary>
        private List<PurchaseAttempt> RecentAttempts { get; set; }

        public IOSPaymentPlatform()
        {
            RecentAttempts = new List<PurchaseAttempt>();
        }

        public override void DoGameStartActions()
        {
        }

        public override void InitPackages(string[] packageIds)
        {
            Debug.Log("Initializing packages: [" + string.Join(", ", packageIds) + "]");

            // We just do a dummy init right now on iOS
            DidInit = true;
        }

        public override void Purchase(PurchaseAttempt attempt)
        {
        }

        private IEnumerator VerifyiOSPurchase(string receipt, string product)
        {
            WWWForm formData = new WWWForm();
            formData.AddField("receipt", receipt);
            formData.AddField("product", product);
            formData.AddField("app", PlatformConstants.APP_PREFIX);
            WWW verificationEndpoint = new WWW("http://payments.example/itunesReceiptValidator.php", formData);

            yield return verificationEndpoint;

            if (RecentAttempts.Count == 0)
            {
                yield break;
            }

            // First match wins, so when two attempts for the same product are pending, the earlier
            // one is taken.
            PurchaseAttempt attempt = RecentAttempts.FirstOrDefault(a => a.Package.PlatformId == product);
            
            if (attempt == null)
            {
                yield break;
            }

            RecentAttempts.Remove(attempt);
            
            PurchasePackage package = attempt.Package;

            if (package != null)
            {
                double quantity = package.GetGrantValue("Credits");
                double vipPoints = package.GetGrantValue("VIPPoints");

                // Here a failed request counts as an invalid purchase as well as being tracked as
                // Unknown.
                if (!string.IsNullOrEmpty(verificationEndpoint.error))
                {
                    UserManager.Instance.MarkInvalidPurchase();
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Unknown, attempt);
                }
                else if (verificationEndpoint.text != product)
                {
                    UserManager.Instance.MarkInvalidPurchase();
                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Fake, attempt);
                }
                else
                {
                    if (UserManager.Instance.StrictPurchaseGranting())
                    {
                        attempt.TriggerComplete();
                    }

                    StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Real, attempt);
                }
            }
            else
            {
                Debug.LogError("Could not track payment verification; package object null.");
            }
        }
    }
}
