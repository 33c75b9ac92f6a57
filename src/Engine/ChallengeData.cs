/*
 * A plain record of one challenge's saved state: progress toward a goal tier, completion and
 * cooldown times, redemption or failure, and the reward resource.
 */
using System;

namespace Engine
{
	public class ChallengeData
	{
		public string Key { get; set; }
		public double Progress { get; set; }
		public int GoalTier { get; set; }
		public bool Completed { get; set; }
		public DateTime CompletedTime { get; set; }
		/// <summary>Hours, as Challenge.CooldownTime.</summary>
		public double CooldownTime { get; set; }
		public DateTime NextCoolTimeDate { get; set; }
		public bool Redeemed { get; set; }
		public bool Failed { get; set; }
		public string ChallengeName { get; set; }
		public string Badge { get; set; }
		public Resource Reward { get; set; }
	}
}
