/*
 * Holds one sale's settings, set in the constructor and read-only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Sale
{
    /// <summary>
    /// Only skipToBuyPage is optional; titleGraphicOverride comes before priority in the argument
    /// list.
    /// </summary>
    public Sale(string key, string titleGraphicOverride, int priority, float percentDiscount, List<Condition> conditions, TimeSpan duration, TimeSpan cooldown, TimeSpan lobbyDialogCooldown, bool addsToVIP, bool skipToBuyPage = false)
    {
        Key = key;
        Priority = priority;
        TitleGraphicOverride = titleGraphicOverride;
        Conditions = conditions;
        PercentageDiscount = percentDiscount;
        Duration = duration;
        Cooldown = cooldown;
        LobbyDialogCooldown = lobbyDialogCooldown;
        AddsToVIP = addsToVIP;
        SkipToBuyPage = skipToBuyPage;
    }

    public string Key { get; private set; }
    /// <summary>
    /// SaleManager sorts ascending by this value, so ActiveSale checks lower values first.
    /// </summary>
    public int Priority { get; private set; }
    public string TitleGraphicOverride { get; private set; }
    public float PercentageDiscount { get; private set; }
    public List<Condition> Conditions { get; private set; }
    /// <summary>
    /// A zero Duration keeps a seen sale eligible indefinitely in SaleManager.IsEligible.
    /// </summary>
    public TimeSpan Duration { get; private set; }
    /// <summary>
    /// Once Duration has passed, the sale stays hidden for this long before its timestamp is reset.
    /// </summary>
    public TimeSpan Cooldown { get; private set; }
    public TimeSpan LobbyDialogCooldown { get; private set; }
    public bool SkipToBuyPage { get; private set; }
    public bool AddsToVIP { get; private set; }
}
