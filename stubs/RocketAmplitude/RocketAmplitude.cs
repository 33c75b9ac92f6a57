// Stand-in for the RocketAmplitude analytics wrapper (Amplitude): sessions, user properties, events and
// revenue are recorded in Events (what each carried in Parameters, same index) and printed; nothing is sent.
// The device id is made once and kept in a file under Application.persistentDataPath, as the SDK keeps it on
// the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class RocketAmplitude
{
	public static readonly RocketAmplitude Instance = new RocketAmplitude();

	public readonly List<string> Events = new List<string>();

	public readonly List<Dictionary<string, object>> Parameters = new List<Dictionary<string, object>>();

	string m_DeviceId;

	public bool logging { get; set; }

	public string getDeviceId()
	{
		if (m_DeviceId == null)
		{
			string path = Path.Combine(Application.persistentDataPath, "amplitude_device_id");
			if (File.Exists(path))
			{
				m_DeviceId = File.ReadAllText(path).Trim();
			}
			else
			{
				m_DeviceId = Guid.NewGuid().ToString();
				File.WriteAllText(path, m_DeviceId);
			}
		}
		return m_DeviceId;
	}

	public void UseAdID()
	{
		Record("useAdId", null);
	}

	/// <summary>
	/// The key is ignored in this stub, unlike the Amplitude SDK, which uses it to pick the project
	/// that events are sent to.
	/// </summary>
	public void init(string apiKey)
	{
		Record("init", null);
	}

	public void startSession()
	{
		Record("startSession", null);
	}

	public void endSession()
	{
		Record("endSession", null);
	}

	public void setUserId(string userId)
	{
		Record("setUserId " + userId, null);
	}

	public void setUserProperties(Dictionary<string, object> properties)
	{
		Record("setUserProperties", properties);
	}

	public void logEvent(string eventName, Dictionary<string, object> parameters)
	{
		Record(eventName, parameters);
	}

	public void logRevenue(string productId, int quantity, double price)
	{
		Record("revenue " + productId + " x" + quantity + " " + price, null);
	}

	void Record(string e, Dictionary<string, object> parameters)
	{
		Events.Add(e);
		Parameters.Add(parameters != null ? new Dictionary<string, object>(parameters) : null);
		Debug.Log("Amplitude: " + e + (parameters != null ? " " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value)) : ""));
	}
}
