/*
 * Records a stage's ID, whether it is completed, and when.
 */
using System;

namespace Engine
{
	public class StageData
	{
		public int ID { get; set; }
		public bool Completed { get; set; }
		public DateTime CompletedTime { get; set; }
	}
}
