/*
 * Records one purchase of a package and its outcome. On success it stores the package as last
 * purchased, grants it, logs success and marks Complete; on error it stores the package as last
 * cancelled, logs the message and marks Error.
 */
using UnityEngine;
using Engine;

public class PurchaseAttempt
{
    public enum PurchaseState
    {
        Processing,
        Error,
        Complete
    }

    public PurchasePackage Package { get; set; }
    public PurchaseState State { get; set; }
    public string Source { get; set; }
    public string Detail { get; set; }
    public string ErrorMessage { get; private set; }

    public void TriggerComplete()
    {
        PlatformConstants.PurchaseManager.LastPurchasedPackage = Package;
        Package.Grant();
        Package.LogSuccess(Source, Detail);

        // State changes only after granting and logging, so code that checks for Complete sees it
        // once those steps are done.
        State = PurchaseState.Complete;
    }

    public void TriggerError(string message)
    {
        PlatformConstants.PurchaseManager.LastCancelledPackage = Package;
        Package.LogFailure(Source, Detail, message);

        ErrorMessage = message;

        Debug.Log("Purchase Attempt Failed: " + message);
        State = PurchaseState.Error;
    }
}
