/*
 * Builds a step graph once through Create and runs it by repeatedly starting whatever has become
 * ready. Each step's completion callback re-enters StartReadySteps, so a step starts as soon as
 * its last dependency completes. This works whether the step finishes at once or later.
 * Dependencies are matched by step reference against the added items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
	// The start-up steps as a dependency graph. Run starts every step whose dependencies have completed,
	// in the order the steps were added, and starts more as steps complete; OnStepCompleted reports each.
	public class InitPipeline
	{
		public class Graph
		{
			internal readonly List<Item> Items = new List<Item>();

			public Item AddItem(IInitStep step)
			{
				var item = new Item(step);
				Items.Add(item);
				return item;
			}
		}

		public class Item
		{
			internal readonly List<IInitStep> Dependencies = new List<IInitStep>();

			internal Item(IInitStep step)
			{
				Step = step;
			}

			internal IInitStep Step { get; private set; }
			internal bool Started { get; set; }
			internal bool Completed { get; set; }

			public Item DependsOn(params IInitStep[] steps)
			{
				Dependencies.AddRange(steps);
				return this;
			}
		}

		private readonly List<Item> items;
		private int completedSteps;

		private InitPipeline(List<Item> items)
		{
			this.items = items;
		}

		public event EventHandler<PipelineStatusArgs> OnStepCompleted;

		public static InitPipeline Create(Action<Graph> build)
		{
			var graph = new Graph();
			build(graph);
			return new InitPipeline(graph.Items);
		}

		public void Run()
		{
			StartReadySteps();
		}

		private void StartReadySteps()
		{
			foreach (Item item in items)
			{
				// A dependency that was never added as an item never counts as completed, so its
				// dependents never start.
				if (!item.Started && item.Dependencies.All(IsCompleted))
				{
					// Set before Run because Run may complete synchronously and re-enter
					// StartReadySteps; the flag keeps that nested pass from starting this step
					// again.
					item.Started = true;
					Item started = item;
					item.Step.Run(() => Complete(started));
				}
			}
		}

		private bool IsCompleted(IInitStep step)
		{
			return items.Any(i => i.Step == step && i.Completed);
		}

		private void Complete(Item item)
		{
			// A second onComplete from the same step is ignored, so counts and events happen once
			// per step.
			if (item.Completed)
			{
				return;
			}

			item.Completed = true;
			completedSteps++;

			// Only this object raises the event; TotalSteps counts every added item, ready or not.
			if (OnStepCompleted != null)
			{
				OnStepCompleted(this, new PipelineStatusArgs
				{
					CompletedSteps = completedSteps,
					TotalSteps = items.Count,
					CompletedStepName = item.Step.Name
				});
			}

			StartReadySteps();
		}
	}
}
