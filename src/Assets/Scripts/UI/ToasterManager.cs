/*
 * Shows queued toast messages one at a time. Queue appends a config and starts it at once if
 * nothing is shown. Update, which the owner must call regularly, retires the current toast once
 * its Duration passes unless IgnoreDuration is set. Retiring tweens the view back to its start
 * position, destroys it in the tween callback, and only then shows the next config, so Current and
 * LastToaster together track both phases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween;

namespace Assets.SlotMachineLogic
{
    public class ToasterConfig {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public TimeSpan Duration { get; set; }
        public Vector3 StartPosition { get; set; }
        public Vector3 EndPosition { get; set; }
        /// <summary>
        /// Seconds for both the slide-in and the slide-out, since the exit tween reads it from the
        /// shown toaster's config.
        /// </summary>
        public float AnimationTime = 0.5f;
        public bool IgnoreDuration { get; set; }
        public ToasterView ToasterPrefabOverride { get; set; }
        public Action<ToasterView> OnInit { get; set; }

        public ToasterConfig() {
            IgnoreDuration = false;
        }
    }

	public class ToasterManager
	{
        public ToasterManager(ToasterView toasterPrefab) {
            ToasterPrefab = toasterPrefab;
            ConfigQueue = new List<ToasterConfig>();
        }

        private ToasterView ToasterPrefab { get; set; }

        private List<ToasterConfig> ConfigQueue { get; set; }

        private ToasterConfig Current { get; set; }

        private DateTime StartTime { get; set; }

        private ToasterView LastToaster { get; set; }

        /// <summary>
        /// While an exit tween runs, Current is already null, so PopNext returns early and the new
        /// config waits for the tween's callback.
        /// </summary>
        public void Queue(ToasterConfig config) {
            ConfigQueue.Add(config);
            if (Current == null)
                PopNext();
        }

        public void Update() {
            if (Current == null)
                return;
            // For example, with a Duration of 5 seconds a toast started at time t is retired on
            // the first Update at or after t+5.
            if (DateTime.UtcNow - StartTime >= Current.Duration && !Current.IgnoreDuration)
                PopNext();
        }

        /// <summary>
        /// A toast that is still queued is removed without ever being shown.
        /// </summary>
        public void DismissToaster(ToasterConfig toaster) {
            if (Current == toaster)
                PopNext();
            else if (ConfigQueue.Contains(toaster))
                ConfigQueue.RemoveAt(ConfigQueue.IndexOf(toaster));
        }

        /// <summary>
        /// Works in two passes: with a toaster on screen it starts the exit and returns, and the
        /// exit callback calls it again with LastToaster cleared so the next config is shown.
        /// </summary>
        private void PopNext() {
            if (LastToaster != null) {
                // If Current is already null, an exit is in progress, so no second tween is
                // started.
                if (Current != null) {
                    // animating off screen
                    HOTween.To(LastToaster.transform, LastToaster.Config.AnimationTime, new TweenParms()
                        .Prop("position", LastToaster.StartPosition)
                        .Ease(EaseType.EaseInSine)
                        .OnComplete(delegate(TweenEvent t) {
                        if (LastToaster != null) {
                            LastToaster.Close();
                            UnityEngine.Object.Destroy(LastToaster.gameObject);
                            LastToaster = null;
                            PopNext();                            
                        }
                    }));
                }

                // Clearing Current stops Update and DismissToaster from acting during the exit.
                Current = null;

                return;
            }

            if (ConfigQueue.Count == 0)
                return;

            StartTime = DateTime.UtcNow;
            // Configs are shown first in, first out.
            Current = ConfigQueue[0];
            ConfigQueue.RemoveAt(0);

            ToasterView newView = null;
            if (Current.ToasterPrefabOverride != null)
                newView = UnityEngine.Object.Instantiate(Current.ToasterPrefabOverride);
            else
                newView = UnityEngine.Object.Instantiate(ToasterPrefab);

            newView.Populate(Current);

            if (Current.OnInit != null)
                Current.OnInit(newView);
            
            newView.transform.position = Current.StartPosition;

            HOTween.To(newView.transform, newView.Config.AnimationTime, new TweenParms()
                .Prop("position", Current.EndPosition));

            // Remembered so the next PopNext animates this view out before showing another.
            LastToaster = newView;
        }
	}
}
