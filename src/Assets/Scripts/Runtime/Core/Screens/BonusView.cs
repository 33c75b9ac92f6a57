/*
 * A screen component that holds a machine name, a config name and a GameLogic reference.
 */
using UnityEngine;
using Engine;
using Facebook.Unity;
using Talvirio.Api;

public class BonusView : ScreenBehavior
{
	public string MachineName;
	public string ConfigName;
    public GameLogic GameLogic;
}
