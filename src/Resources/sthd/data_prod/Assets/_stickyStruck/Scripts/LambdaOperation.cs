/*
 * Wraps an Action as a MachineOperation that runs it once and completes in the same step.
 */
using UnityEngine;
using System;
using System.Collections;

public class LambdaOperation : MachineOperation
    {
        public LambdaOperation(Action lambda)
        {
            Lambda = lambda;
        }

        private Action Lambda { get; set; }

        protected override IEnumerator Process()
        {
            if (Lambda != null)
            {
                Lambda();
            }
            // Complete runs even when the action is null.
            Complete();
            yield break;
        }

    }
