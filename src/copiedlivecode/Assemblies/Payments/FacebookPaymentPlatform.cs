/*
 * Payment platform that marks itself initialized as soon as InitPackages is called, without
 * contacting any store or using the package ids.
 */
using UnityEngine;
using Engine;

namespace Assets.Payments
{
    public class FacebookPaymentPlatform : PaymentPlatform
    {
        public FacebookPaymentPlatform()
        {
        }

        public override void InitPackages(string[] packageIds)
        {
            DidInit = true;
        }

        public override void DoGameStartActions()
        {
        }

        public override void Purchase(PurchaseAttempt attempt)
        {
        }
    }
}
