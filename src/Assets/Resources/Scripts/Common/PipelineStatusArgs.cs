/*
 * Progress sent with each OnStepCompleted: steps done, total, and the finished step's name.
 */
using System;

namespace Common
{
	public class PipelineStatusArgs : EventArgs
	{
		public int CompletedSteps { get; set; }

		public int TotalSteps { get; set; }

		public string CompletedStepName { get; set; }
	}
}
