/*
 * Holds the package name, time and time zone of a failed purchase.
 */
using System;

public class PurchaseFailedPayload
{
    public string PackageName
    {
        get;
        set;
    }

    public DateTime PurchaseTime
    {
        get;
        set;
    }

    public string TimeZone
    {
        get;
        set;
    }
}
