/*
 * Hides a notification badge while the UTC time stored under DateTimeKey is still ahead; Trigger
 * sets that time 5 to 8 days out.
 */
using System;
using UnityEngine;

public class NotifJewel : MonoBehaviour
{
  public string DateTimeKey;

  void Start()
  {
    if (UserManager.Instance.User.Dates.ContainsKey(DateTimeKey) && UserManager.Instance.User.Dates[DateTimeKey] > DateTime.UtcNow)
    {
      this.gameObject.SetActive(false);
    }
  }

  public void Trigger()
  {
    UserManager.Instance.User.Dates[DateTimeKey] = DateTime.UtcNow.AddDays(UnityEngine.Random.Range(5f, 8f));
    this.gameObject.SetActive(false);
  }
}
