using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is used to manage the sequence of operations that need to occur while a machine loads.
/// </summary>
public class MachineOperationQueue
{
	/// <summary>
	/// This is a queue of operations needing to be executed in the future.
	/// </summary>
	private List<MachineOperation> Queue = new List<MachineOperation>();

	/// <summary>
	/// This is a list of all the items that are active (read: executing but not complete)
	/// </summary>
	private List<MachineOperation> Active = new List<MachineOperation>();

	/// <summary>
	/// This is a list of all the items that are currently in the background, if the currently queue is being skipped.
	/// </summary>
	private List<MachineOperation> Background = new List<MachineOperation>();

	/// <summary>
	/// A callback method that triggers when the queue is empty and there are no active items.
	/// 
	/// This is trigged after the queue has begun executing the queued items.
	/// </summary>
	public Action OnQueueEmpty { get; set; }

	/// <summary>
	/// Indicates whether or not debug logging should be out put to unity to help
	/// indicate what is occurring within this class.
	/// </summary>
	public bool DebugEnabled { get; set; }

	/// <summary>
	/// The ID of this queue (represented as a GUID) for better debugging
	/// </summary>
	private string DebugId { get; set; }

	/// <summary>
	/// An auto-incrementing number that allows the machine to handle the execution
	/// sequence of the machine operations being processed.
	/// </summary>
	private int NextPriority { get; set; }

	/// <summary>
	/// Indicates whether or not the queue is currently being skipped at this moment.
	/// 
	/// NOTE: The queue can come out of skipping automatically when a SkipBlock
	/// item is detected. You would can still make an active item left behind
	/// if there is still an operation that relies on a pervious operation finishing
	/// before it can exit.
	/// </summary>
	private bool IsSkipping { get; set; }

	public MachineOperationQueue()
	{
		DebugId = Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	/// <summary>
	/// Indicates whether or not the queue is empty
	/// </summary>
	/// <returns>True if the queue is empty; or false otherwise.</returns>
	public bool IsEmpty()
	{
		return Queue.Count == 0 && Active.Count == 0;
	}

	/// <summary>
	/// Appends an operation to the end of the queue, to be executed
	/// after all previous operations have completed execution.
	/// </summary>
	/// <param name="operation"></param>
	public void Append(MachineOperation operation)
	{
		operation.Priority = NextPriority;
		Queue.Add(operation);

		if (DebugEnabled)
			DebugMessage("Appending {0} to queue {1}", operation.GetType().Name, DebugId);
	}

	/// <summary>
	/// Pushes the operation on to the queue; but will always execute after
	/// the currently queued/executing items are complete. This is extremely useful
	/// for operations that need the queue to do work before its executed.
	/// </summary>
	/// <param name="operation"></param>
	public void Push(MachineOperation operation)
	{
		NextPriority++;
		Append(operation);

		if (DebugEnabled)
			DebugMessage("Pushing {0} to queue {1}", operation.GetType().Name, DebugId);
	}

	/// <summary>
	/// Inserts an operation into the queue at the available priority. This will cause the
	/// queue to re-sort the entire queue based on the new priority settings.
	/// </summary>
	/// <param name="operation"></param>
	public void Insert(MachineOperation operation, int priority)
	{
		operation.Priority = priority;
		Queue.Add(operation);

		if (Queue.Count > 1 && (operation.Priority < Queue[Queue.Count - 2].Priority))
			Queue.Sort(PrioritySort);

		if (DebugEnabled)
			DebugMessage("Inserting {0} at priority {1} to queue {2}", operation.GetType().Name, priority, DebugId);
	}

	/// <summary>
	/// Executes all the queued operations within the queue. This is generally the normal way
	/// to go about executing all operations.
	/// </summary>
	public void Execute(bool isForce = false)
	{
		if (DebugEnabled)
		{
			Debug.Log("On Execution");
			Debug.Log(ToString());
		}

		if (Queue.Count == 0)
			return;

		if (Active.Count != 0 && !isForce)
			return;
		
		if (IsSkipping)
		{
			while (Queue.Count > 0)
			{
				MachineOperation operation = Queue[0];

				if (operation.SkipBlock)
					break;
				
				if (operation.Skip())
				{
					Queue.RemoveAt(0);
					
					if (DebugEnabled)
						DebugMessage("Skipping {0} to queue {1}", operation.GetType().Name, DebugId);
				}
				else
					break;
			}

			if (Queue.Count == 0)
				return;
		}

		List<MachineOperation> execute = new List<MachineOperation>();

		MachineOperation first = Queue.FirstOrDefault(op => !op.RunInBackground);

		if (first == null)
			first = Queue.First();

		MachineOperation item = first;

		while (item != null && (item.Priority == first.Priority || (item.Priority <= first.Priority && item.RunInBackground)))
		{
			Queue.Remove(item);
			execute.Add(item);

			item = Queue.FirstOrDefault();
		}

		UnityRunner runner = UnityRunner.Instance;

		foreach (MachineOperation operation in execute)
		{
			if (operation.RunInBackground)
			{
				operation.OnCompleteCallback = OnBackgroundOperationComplete;
				Background.Add(operation);
			}
			else
			{
				operation.OnCompleteCallback = OnOperationComplete;
				Active.Add(operation);
			}

			if (DebugEnabled)
				DebugMessage("Adding {0} in queue {1}", operation.GetType().Name, DebugId);
		}

		foreach (MachineOperation operation in execute)
		{
			runner.StartCoroutine(operation.Execute());

			if (DebugEnabled)
				DebugMessage("Executing {0} in queue {1}", operation.GetType().Name, DebugId);
		}

	}
	/// <summary>
	/// Clear the background queue of all items.
	/// </summary>
	public void ClearBackgroundQueue()
	{
		if (Background.Count == 0)
			return;

		List<MachineOperation> localBackground = new List<MachineOperation>(Background);

		foreach (MachineOperation operation in localBackground)
		{
			bool result = operation.Skip();

			if (!result)
				Debug.LogError("Failed to SKIP background queue item " + operation.GetType().Name);
			else if (DebugEnabled)
				DebugMessage("Clearing {0} from background queue in queue {1}", operation.GetType().Name, DebugId);
		}

		Background.Clear();
	}

	/// <summary>
	/// Skips all active operations that are executing in the queue. Not both that this
	/// will not clear the queue and could leave extra operations that still need to be
	/// executed in the queue to bring the machine back into a 'sane' state.
	/// </summary>
	public void Skip()
	{
		if (IsSkipping)
			return;

		IsSkipping = true;

		List<MachineOperation> localActive = new List<MachineOperation>(Active);

		// Skip all active items that have been queued and in execution.
		foreach (MachineOperation operation in localActive)
		{
			operation.Skip();

			if (DebugEnabled)
				DebugMessage("Skipping active {0} in queue {1}", operation.GetType().Name, DebugId);
		}

		IsSkipping = false;
	}

	/// <summary>
	/// Listens for when a background operation completes so we can remove
	/// it from the background queue and by-pass any further notifications
	/// when the operation is completed.
	/// </summary>
	/// <param name="operation"></param>
	private void OnBackgroundOperationComplete(MachineOperation operation)
	{
		operation.OnCompleteCallback = null;
		Background.Remove(operation);
	}

	/// <summary>
	/// Listens for when an operation completes, so it can be removed
	/// for the active queue and by-pass notifications.
	/// </summary>
	/// <param name="operation"></param>
	private void OnOperationComplete(MachineOperation operation)
	{
		operation.OnCompleteCallback = null;
		Active.Remove(operation);

		if (DebugEnabled)
			DebugMessage("{0} completed in queue {1}", operation.GetType().Name, DebugId);

		if (IsEmpty())
		{
			// This queue has nothing else to do, so we turn it back off.
			if (OnQueueEmpty != null)
				OnQueueEmpty();

			if (DebugEnabled)
				DebugMessage("Queue empty in queue {0}", DebugId);
		}
		else
			Execute(false);

		if (DebugEnabled)
		{
			Debug.Log("On Completion of " + operation.GetType());
			Debug.Log(ToString());
		}
	}

	/// <summary>
	/// A sort iteration so the queue will be sorted based on the queue priority
	/// </summary>
	/// <param name="x"></param>
	/// <param name="y"></param>
	/// <returns></returns>
	private int PrioritySort(MachineOperation x, MachineOperation y)
	{
		if (x.Priority < y.Priority)
			return -1;
		if (x.Priority > y.Priority)
			return 1;
		return 0;
	}

	private void DebugMessage(string message, params object[] args)
	{
		if (args == null || args.Length == 0)
			Debug.Log(message);

		Debug.Log(string.Format(message, args));
	}

	public override string ToString()
	{
		StringBuilder result = new StringBuilder();
		result.Append("=============" + DebugId + " Operation Queue Contents ================\n");
		result.Append("Queue: " + Queue.Count + "\n");
		Queue.ForEach(op => result.Append("In Queue: " + op.GetType() + "\n"));

		result.Append("Active: " + Active.Count + "\n");
		Active.ForEach(op => result.Append("In Active: " + op.GetType() + "\n"));

		result.Append("Background: " + Background.Count + "\n");
		Background.ForEach(op => result.Append("In Background: " + op.GetType() + "\n"));

		return result.ToString();
	}
}
