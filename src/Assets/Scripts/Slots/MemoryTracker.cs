using UnityEngine;
using System.Collections.Generic;
using System;

public class MemoryTracker : MonoBehaviour
{
    public const float SIZE_MB = 1024 * 1024;

    // Wrapper class for memory returned from the native side
    public class MemoryStatus
    {
        public long FreeBytes;
        public long ReservedBytes;
        public long MaxBytes;
    }

    public void Start()
    {
        DontDestroyOnLoad(this);
        DontDestroyOnLoad(gameObject);

        // When we start, register with the native side to receive low memory callbacks
        using (AndroidJavaClass proxy = new AndroidJavaClass(
             "com.calretro.memorytracker.MemoryTrackerProxy"))
        {
            proxy.CallStatic("setLowMemoryCallbackInfo", gameObject.name, "LowMemoryCallback");
            Debug.LogWarning("Called setLowMemoryCallbackInfo!");
        }
    }

    // Callback method for native side low memory events. The name of this method
    // must match the one specified to the native side when we call setLowMemoryCallbackInfo.
    // memoryInfo argument is a string containing free memory | reserved memory | max memory
    // in bytes, '|' delimited.
    public void LowMemoryCallback(string memoryInfo)
    {
        MemoryStatus status = ParseStatus(memoryInfo);

        Debug.LogWarning(string.Format("Received low memory warning!\nFree: {0}\nReserved: {1}\nMax: {2}",
            status.FreeBytes, status.ReservedBytes, status.MaxBytes));

        float reservedMb = (float)status.ReservedBytes / SIZE_MB;
        float freeMb = (float)status.FreeBytes / SIZE_MB;
        float maxMb = (status.MaxBytes > 0) ? (float)status.MaxBytes / SIZE_MB : SystemInfo.systemMemorySize;

        var qosParms = new Dictionary<string, object>()
		{
			{ "scene", Application.loadedLevelName },
			{ "uptime", Time.realtimeSinceStartup },
			{ "latestMachine", String.IsNullOrEmpty(SlotLoader.LatestMachine)?"none":SlotLoader.LatestMachine},
			{ "systemReserved", reservedMb },
			{ "systemFree",  freeMb },
			{ "systemMemorySize", maxMb },
			{ "percentSystemUsed",  reservedMb/maxMb }
		};

        StatsManager.Instance.LogEvent("QoSMemoryWarning", qosParms);
    }

    // Returns the current memory status on the native side.
    public static MemoryStatus GetCurrentMemoryStatus()
    {
        using (AndroidJavaClass proxy = new AndroidJavaClass(
                "com.calretro.memorytracker.MemoryTrackerProxy"))
        {
            string rawStatus = proxy.CallStatic<string>("getMemoryStatus");
            return ParseStatus(rawStatus);
        }
    }

    // Expects status string in format of free memory | reserved memory | max memory
    protected static MemoryStatus ParseStatus(string statusString)
    {
        if (!string.IsNullOrEmpty(statusString))
        {
            string[] memString = statusString.Split(new char[] { '|' });
            if (memString.Length == 3)
            {
                MemoryStatus status = new MemoryStatus
                {
                    FreeBytes = Convert.ToInt64(memString[0]),
                    ReservedBytes = Convert.ToInt64(memString[1]),
                    MaxBytes = Convert.ToInt64(memString[2])
                };
                return status;
            }
        }
        return null;
    }
}
