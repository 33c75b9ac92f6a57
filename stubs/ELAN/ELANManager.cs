// Stand-in for ELAN (Easy Local Android Notifications): scheduled notifications are kept in Scheduled
// (a newer one with the same id replaces the older), cancelling removes them; nothing fires on its own,
// so no notification ever opens the app.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ELANManager
{
	public class Notification
	{
		public int Id;
		public string Title;
		public string Message;
		public DateTime FireTime;
	}

	public static readonly List<Notification> Scheduled = new List<Notification>();

	static int s_OpenedNotifId = -1;

	public static void SendNotification(int id, string title, string message, long delaySeconds)
	{
		Scheduled.RemoveAll(n => n.Id == id);
		Scheduled.Add(new Notification { Id = id, Title = title, Message = message, FireTime = DateTime.UtcNow.AddSeconds(delaySeconds) });
		Debug.Log("ELAN: scheduled notification " + id + " in " + delaySeconds + " s: " + title);
	}

	public static void CancelLocalNotification(int id)
	{
		Scheduled.RemoveAll(n => n.Id == id);
	}

	/// <summary>
	/// This always returns -1 here, because nothing sets it; ELAN returns the id of the
	/// notification that opened the app.
	/// </summary>
	public static int GetNotifID()
	{
		return s_OpenedNotifId;
	}

	public static void ClearNotifID()
	{
		s_OpenedNotifId = -1;
	}
}
