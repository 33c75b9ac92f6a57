/*
 * Holds one mission's state: key, goal, progress, completion or failure with its time, spins
 * counted, first spin time and chain layout.
 */
using System;

namespace Engine
{
	public class MissionData
	{
		public string Key { get; set; }
		public double Goal { get; set; }
		public double Progress { get; set; }
		public bool Completed { get; set; }
		public DateTime CompletedTime { get; set; }
		public bool Failed { get; set; }
		public int SpinsCompleted { get; set; }
		public DateTime FirstSpinTime { get; set; }
		public ChainLayout ChainLayout { get; set; }
	}
}
