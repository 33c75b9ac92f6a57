using Tournaments;
using UnityEngine;
using Engine;
using RTUtil;
using Rocket.Unity;
using RTSocial;
using Facebook.Unity;
using Talvirio.Api;

public class BonusView : ScreenBehavior
{
	public string MachineName;
	public string ConfigName;
    public GameLogic GameLogic;
}
