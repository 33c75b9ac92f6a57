using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SimpleTransition : MonoBehaviour
{
	[Serializable]
	public class TransitionStep
	{
		public float DurationSeconds;
		public GameObject[] PrefabToSpawn;
		public Transform Parent;
		public bool DontWait;
		public bool Swappable;
		public bool NotSkippable;
        public Action<string> OnEvent;
        public Action<TransitionStepOperation> OnExecute { get; set; }

		public GameObject GetRandomPrefab()
		{
			if (PrefabToSpawn.Length == 0)
			{
				return null;
			}
			else
			{
				int index = UnityEngine.Random.Range(0, PrefabToSpawn.Length);
				return PrefabToSpawn[index];
			}
		}
	}

	public class TransitionStepOperation : MachineOperation
	{
		public TransitionStepOperation(TransitionStep step)
		{
			Skippable = !step.NotSkippable;
			Step = step;
		}

		public TransitionStep Step { get; private set; }
		public GameObject SpawnedInstance { get; private set; }

		protected override IEnumerator Process()
		{
			// instantiate prefab effect
			GameObject prefabToSpawn = Step.GetRandomPrefab();
			
			if (prefabToSpawn != null)
			{
				if (Step.Parent != null)
				{
					SpawnedInstance = Util.InstantiateOnParent(prefabToSpawn, Step.Parent);
					SpawnedInstance.transform.localPosition = prefabToSpawn.transform.localPosition;
				}
				else
				{
					SpawnedInstance = Instantiate(prefabToSpawn) as GameObject;
				}
				
				if (!SpawnedInstance.activeSelf)
				{
					SpawnedInstance.SetActive(true);
				}
				
				AssignAutomaticScriptValues();
			}

			if (Step.OnExecute != null)
			{
				Step.OnExecute(this);
			}
			
			yield return new WaitForSeconds(Step.DurationSeconds);
		}

		protected override void OnSkippedOrCompleted()
		{
			if (SpawnedInstance != null)
			{
				Destroy(SpawnedInstance);
			}
		}
		
		private void AssignAutomaticScriptValues()
		{
			// tell everyone the current machine win total
			UILogic uiLogic = FindObjectOfType<UILogic>();
			if (uiLogic != null && uiLogic.CurrentSlotMachineUI != null)
			{
				// assign credit amount targets (do not forget to call Animate at a later point)
				CreditAmountTarget[] targets = SpawnedInstance.GetComponents<CreditAmountTarget>();
				foreach (CreditAmountTarget target in targets)
				{
					target.Increment(uiLogic.CurrentSlotMachineUI.WinAmount, false, Step.DurationSeconds * 0.3f);
				}
			}

            // get transition events to hook into
            SimpleTransitionEvent transitionEvent = SpawnedInstance.GetComponent<SimpleTransitionEvent>();
            if (transitionEvent != null && Step.OnEvent != null)
            {
                Step.OnEvent(transitionEvent.EventName);
            }
		}
	}
	
	public List<TransitionStep> Steps;

	private readonly MachineOperationQueue Queue = new MachineOperationQueue();

    public Action OnComplete { get; set; }
	//callback occurs when the sender receives a simple transition event
	public Action<string> OnEvent { get; set; }

	public void Trigger()
	{
		if (Steps == null || Steps.Count == 0)
		{
			Debug.LogError("SimpleTransition " + name + " has no steps defined");
			return;
		}
		
		foreach (var step in Steps)
		{
            step.OnEvent = OnEvent;
            if (step.DontWait)
            {
                // append the step because it's supposed to run in parallel to the queue, 
                // so stick it at the end, the queue's don't-wait functionality will take care of that
                Queue.Append(new TransitionStepOperation(step));
            }
            else
            {
                // push steps in backwards order
                Queue.Push(new TransitionStepOperation(step));
            }
		}
		
		Queue.OnQueueEmpty = OnQueueEmpty;
		
		Queue.Execute(false);
	}

	public void Skip()
	{
		Queue.Skip();
	}

	private void OnQueueEmpty()
	{
		// clear reference on spawn through
		foreach (var step in Steps)
		{
			step.OnExecute = null;
		}

		if (OnComplete != null)
		{
			OnComplete.Invoke();
		}
	}
}
