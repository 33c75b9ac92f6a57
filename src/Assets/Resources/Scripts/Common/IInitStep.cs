using System;

namespace Common
{
	// One step of the start-up pipeline: does its work and calls onComplete when done (at once or later).
	public interface IInitStep
	{
		string Name { get; }

		void Run(Action onComplete);
	}
}
