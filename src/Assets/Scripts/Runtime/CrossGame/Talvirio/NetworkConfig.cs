/*
 * Fetches the network configuration through the API and builds NetworkExperiments from it,
 * tracking progress in ConfigState. A timeout resets the state and calls LoadConfig again; an
 * error resets it to Uninitialized; a response of the wrong type marks it Invalid. A valid
 * response goes to a coroutine that waits for RocketNetwork to reach Authenticated, because the
 * experiments need RocketNetwork.Id. The coroutine then stores the file version in the cache and
 * sets Initialized.
 */
using Talvirio.Api;
using Talvirio.Api.Responses;
using UnityEngine;

namespace Talvirio
{
    public static class NetworkConfig
    {
        public enum State
        {
            Uninitialized,
            Initializing,
            Initialized,
            Invalid
        }

        public static State ConfigState { get; private set; }
        public static NetworkExperiments Experiments { get; private set; }

        /// <summary>
        /// Experiments is left unchanged when the cache has no experiment data. ConfigState is
        /// never touched here, so LoadConfig still fetches afresh.
        /// </summary>
        public static void InitFromCache()
        {
            if (TalvirioCore.Cache.Data.NetworkExperiments != null)
            {
                Experiments = new NetworkExperiments(TalvirioCore.Cache.Data.NetworkExperiments);
            }
        }

        public static void LoadConfig()
        {
            // Only Uninitialized starts a request, so calls made while loading, after success or
            // after an Invalid response do nothing.
            if (ConfigState != State.Uninitialized)
            {
                return;
            }

            ConfigState = State.Initializing;
            TalvirioCore.Log("Loading Config");

            TalvirioCore.Api.GetNetworkConfig(new TalvirioHandler(OnSuccess, OnError, OnTimeout));
        }

        public static void ReloadConfig()
        {
            // Unlike LoadConfig, this sends a request from Uninitialized, Initializing or Invalid;
            // only Initialized stops it.
            if (ConfigState == State.Initialized)
            {
                return;
            }

            ConfigState = State.Initializing;
            TalvirioCore.Log("Reloading Config");

            TalvirioCore.Api.GetNetworkConfig(new TalvirioHandler(OnSuccess, OnError, OnTimeout));
        }

        private static void OnTimeout(ErrorResponse obj)
        {
            // Resetting to Uninitialized first is what lets the LoadConfig call below pass its
            // guard and resend.
            ConfigState = State.Uninitialized;

            TalvirioCore.Log("Load timed out, retrying...");
            LoadConfig();
        }

        private static void OnError(ErrorResponse obj)
        {
            ConfigState = State.Uninitialized;
            Debug.LogError(obj.Code + " " + obj.Error);
        }

        private static void OnSuccess(ITalvirioResponse obj)
        {
            if (!(obj is NetworkConfigResponse))
            {
                Debug.LogError("Unrecognized response to GetCrossGameConfig: " + obj.GetType());
                ConfigState = State.Invalid;
                return;
            }

            UnityRunner.Instance.StartCoroutine(InitializeConfig((NetworkConfigResponse) obj));
        }

        private static System.Collections.IEnumerator InitializeConfig(NetworkConfigResponse networkConfigResponse)
        {
            TalvirioCore.Log("Intiializing network experiments");

            var retries = 0;
            // The wait grows with each pass through ++retries. The loop has no cap, so ConfigState
            // stays Initializing until authentication completes.
            while (RocketNetwork.AuthenticationState != RocketNetwork.State.Authenticated)
            {
                TalvirioCore.Log("Waiting for RocketNetwork authentication");
                yield return new WaitForSeconds(TalvirioCore.CalculateExponentialBackoff(++retries));
            }

            TalvirioCore.Log("Parsing network experiments");

            Experiments = new NetworkExperiments(
                RocketNetwork.Id,
                networkConfigResponse);

            TalvirioCore.Cache.UpdateConfigVersion(networkConfigResponse.FileVersion);

            ConfigState = State.Initialized;
        }
    }
}
