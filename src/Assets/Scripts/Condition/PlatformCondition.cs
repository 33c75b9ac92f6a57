/*
 * Holds only when the configured platform name equals the running Unity player's platform, mapped
 * to a lowercase name.
 */
using UnityEngine;

public class PlatformCondition : Condition
{
    public const string ConfigKey = "Platform";

    const string Android = "android";
    const string IOS = "ios";
    const string Amazon = "amazon";
    const string Web = "web";

    public PlatformCondition(string platform)
    {
        Platform = platform;
    }

    public string Platform { get; private set; }

    public override bool IsValid()
    {
        // The string comparison is case-sensitive, so a configured "iOS" does not match "ios".
        return (Platform == CurrentPlatform);
    }

    static string CurrentPlatform
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return IOS;
                case RuntimePlatform.WebGLPlayer:
                    return Web;
                // The editor, desktop and every other runtime also report as android.
                default:
                    return Android;
            }
        }
    }
}
