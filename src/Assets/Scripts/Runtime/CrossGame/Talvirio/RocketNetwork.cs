/*
 * Keeps the player's Rocket network account: it authenticates with a device id and, for Facebook
 * users, a Facebook token, then saves and refreshes this game's spend, level and VIP tier.
 * Authenticate starts a coroutine that waits for the user and any Facebook login. ConnectInternal
 * then sends the identify request, and success stores session data, sets Authenticated and
 * registers the push token. The property setters raise GameData and route through
 * CheckAuthenticationAndSave. Every server response passes through UpdateNetworkData, which
 * rebuilds GameData and the cross-game NetworkData. AuthenticationState, the pending save handles
 * and the refresh handle are shared by all these paths.
 */
using System.Collections.Generic;
using Talvirio.Api;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;
using Engine;
using Facebook.Unity;
using UnityEngine;

namespace Talvirio
{
    public static class RocketNetwork
    {
        /// <summary>
        /// Values sent as AuthNetwork in the identify request. When Facebook data is present,
        /// ConnectInternal lists it before the device entry.
        /// </summary>
        private const int FacebookNetworkId = 1;
        private const int DeviceNetworkId = 2;

        /// <summary>
        /// Checked before each new save is queued: at 9 pending the oldest is cancelled, so at most
        /// 9 remain outstanding after adding.
        /// </summary>
        private const int MaxSavesPending = 8;

        public enum State
        {
            NotAuthenticated,
            Authenticating,
            Authenticated,
            Invalid
        }

        /// <summary>
        /// A public field rather than a property, so outside code can read and set it;
        /// NetworkConfig polls it until it reads Authenticated.
        /// </summary>
        public static State AuthenticationState = State.NotAuthenticated;

        /// <summary>
        /// This game's own values: the higher of local user stats and the server record. The
        /// setters raise it and each save sends it. It is null until the first identify, save or
        /// refresh response.
        /// </summary>
        public static NetworkGameData GameData { get; private set; }
        /// <summary>
        /// Aggregate over every game in AllGameData, with spend summed and level and VIP tier
        /// maxed. InitFromCache also restores it from the cache.
        /// </summary>
        public static NetworkGameData NetworkData { get; private set; }
        /// <summary>
        /// Per-game records from the last server response, keyed by network code.
        /// </summary>
        public static Dictionary<string, NetworkGameData> AllGameData { get; private set; }
        public static string SessionToken { get; private set; }
        public static string Id { get; private set; }
        public static string InstalationId { get; private set; }

        /// <summary>
        /// A save made while Authenticating starts HoldSaveForConnection only when this is false.
        /// It is set as that coroutine starts.
        /// </summary>
        private static bool s_holdingSaveForInit;
        /// <summary>
        /// Handle of the identify request in flight. Authenticate cancels it before starting over,
        /// and each identify callback clears it.
        /// </summary>
        private static TalvirioCancelable s_authenticationHandle;
        /// <summary>
        /// Handles of outstanding saves, oldest first. Each save callback removes its own entry,
        /// and Refresh will not start while any remain.
        /// </summary>
        private static readonly LinkedList<TalvirioCancelable> s_pendingSaves = new LinkedList<TalvirioCancelable>();
        /// <summary>
        /// Set while a GetRocketAccount request is outstanding. A 401 or 403 on a save cancels it.
        /// </summary>
        private static TalvirioCancelable s_refreshRequest;
        /// <summary>
        /// Records IsFBUser when the last attempt left the user wait. This lets a Facebook user
        /// reauthenticate after an attempt that began before they were a Facebook user.
        /// </summary>
        private static bool s_authenticatingWithFacebook;

        #region Statistics/GameData

        /// <summary>
        /// Builds the result in stages: empty when there is no Id, only RocketId when NetworkData
        /// is missing, otherwise also aggregate spend, VIP tier and level.
        /// </summary>
        public static Dictionary<string, object> GetNetworkStats()
        {
            var statistics = new Dictionary<string, object>(); 
            
            if (string.IsNullOrEmpty(Id))
            {
                return statistics; //No network id, return empty object
            }
            statistics["RocketId"] = Id;

            if(NetworkData == null)
            {
                return statistics; //No network data, return empty object
            }
            statistics["NetworkTotalSpend"] = NetworkData.TotalSpend;

            statistics["NetworkVipTier"] = NetworkData.VipTier;

            statistics["NetworkLevel"] = NetworkData.Level;

            return statistics;
        }

        /// <summary>
        /// Uses the network code from TalvirioConfig when one is mapped, otherwise the name as
        /// given. Returns false for an empty name or before any server data has arrived.
        /// </summary>
        public static bool HasPlayedGame(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            var code = name;
            if (TalvirioConfig.GameToNetworkCodes.ContainsKey(name))
            {
                code = TalvirioConfig.GameToNetworkCodes[name];
            }

            return AllGameData != null && AllGameData.ContainsKey(code);
        }

        /// <summary>
        /// Uses the same name-to-code mapping as HasPlayedGame. Returns null for an empty name,
        /// with no server data, or when the code is unknown.
        /// </summary>
        public static NetworkGameData GetGameData(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var code = name;
            if (TalvirioConfig.GameToNetworkCodes.ContainsKey(name))
            {
                code = TalvirioConfig.GameToNetworkCodes[name];
            }

            return AllGameData != null && AllGameData.ContainsKey(code) ? AllGameData[code] : null;
        }

        #endregion

        #region Authentication

        public static void Authenticate()
        {
            // A new attempt proceeds when NotAuthenticated, or for a Facebook user whose last
            // attempt began as non-Facebook. Example: state Authenticated, IsFBUser true and the
            // flag false gives true && false, so no early return.
            if (AuthenticationState != State.NotAuthenticated && (!UserManager.Instance.User.IsFBUser || s_authenticatingWithFacebook))
            {
                TalvirioCore.Log("Attempting to reauth when already authed. (" + RocketNetwork.AuthenticationState + ", "
                              + UserManager.Instance.User.IsFBUser + ", " + s_authenticatingWithFacebook + ")");
                return;
            }

            if (s_authenticationHandle != null)
            {
                // An identify request still outstanding is cancelled with a reason message before
                // the replacement attempt begins.
                s_authenticationHandle.Invoke("Reauthenticating with new ids.");
            }

            TalvirioCore.Log("Authenticating with the Rocket Network");

            // Set before the coroutine starts, so saves made in the meantime are held rather than
            // calling Authenticate again.
            AuthenticationState = State.Authenticating;
            UnityRunner.Instance.StartCoroutine(WaitForUserInitialization());
        }

        /// <summary>
        /// Restores the id, installation id and aggregate data from the cache, skipping empty
        /// values. Getters and GetNetworkStats then have data before authentication;
        /// AuthenticationState and GameData are untouched.
        /// </summary>
        public static void InitFromCache()
        {
            if (!string.IsNullOrEmpty(TalvirioCore.Cache.Data.RocketId))
            {
                Id = TalvirioCore.Cache.Data.RocketId;
            }

            if (!string.IsNullOrEmpty(TalvirioCore.Cache.Data.InstallationId))
            {
                InstalationId = TalvirioCore.Cache.Data.InstallationId;
            }

            if (TalvirioCore.Cache.Data.NetworkData != null)
            {
                NetworkData = NetworkGameData.Copy(TalvirioCore.Cache.Data.NetworkData);
            }
        }

        /// <summary>
        /// Polls once per second until a user exists and, for a Facebook user, until FB.IsLoggedIn.
        /// It then connects, first loading the Facebook profile if none is loaded. Identify
        /// timeouts and a failed profile load start this coroutine again.
        /// </summary>
        public static System.Collections.IEnumerator WaitForUserInitialization()
        {
            while (true)
            {
                if (UserManager.Instance.User == null)
                {
                    TalvirioCore.Log("Waiting for user initialization");

                    yield return new WaitForSeconds(1.0f);
                    continue;
                }

                s_authenticatingWithFacebook = UserManager.Instance.User.IsFBUser;
                if (s_authenticatingWithFacebook)
                {
                    TalvirioCore.Log("Authing with Facebook");
                }

                if (UserManager.Instance.User.IsFBUser && !FB.IsLoggedIn)
                {
                    TalvirioCore.Log("Waiting for Facebook connect");

                    yield return new WaitForSeconds(1.0f);
                    continue;
                }

                break;
            }

            if (UserManager.Instance.User.IsFBUser && FacebookManager.Instance.LocalUser == null)
            {
                FacebookManager.Instance.LoadRemoteOrCachedUser(OnFacebookConnect);
            }
            else
            {
                ConnectInternal();
            }
        }

        private static void OnFacebookConnect(FBUser obj)
        {
            // If loading left no local profile, the whole wait-and-connect sequence restarts
            // rather than connecting with device data only.
            if (FacebookManager.Instance.LocalUser == null)
            {
                UnityRunner.Instance.StartCoroutine(WaitForUserInitialization());
                return;
            }

            ConnectInternal();
        }

        /// <summary>
        /// The device entry is always sent. A Facebook entry is put first only for a Facebook user
        /// with a loaded profile and a non-empty access token. A missing device id returns to
        /// NotAuthenticated with no request, so the next save or Authenticate call tries again.
        /// </summary>
        private static void ConnectInternal()
        {
            var deviceId = RocketAmplitude.Instance.getDeviceId();
            if (string.IsNullOrEmpty(deviceId))
            {
                TalvirioCore.Log("Device id is null.");
                AuthenticationState = State.NotAuthenticated;
                return;
            }

            RocketIdentifyRequest.NetworkData[] networks;
            //Setup device authentication
            var deviceData = new RocketIdentifyRequest.NetworkData
            {
                AuthNetwork = RocketNetwork.DeviceNetworkId,
                AuthData = new RocketIdentifyRequest.NetworkData.NetworkAuthData
                {
                    NetworkId = deviceId
                },
            };

            //Attempt to authenticate with Facebook
            if (UserManager.Instance.User.IsFBUser && FacebookManager.Instance.LocalUser != null
                && AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString))
            {
                TalvirioCore.Log("Got Facebook data");
                var localUser = FacebookManager.Instance.LocalUser;
                var expirationDate = AccessToken.CurrentAccessToken.ExpirationTime;
                // A time of unspecified kind is relabelled as UTC without changing its clock
                // value; Local or Utc times are sent as they are.
                if (expirationDate.Kind == System.DateTimeKind.Unspecified)
                {
                    expirationDate = System.DateTime.SpecifyKind(expirationDate, System.DateTimeKind.Utc);
                }

                var fbData = new RocketIdentifyRequest.NetworkData
                {
                    AuthNetwork = RocketNetwork.FacebookNetworkId,
                    AuthData = new RocketIdentifyRequest.NetworkData.NetworkAuthData
                    {
                        NetworkId = localUser.Id,
                        AccessToken = AccessToken.CurrentAccessToken.TokenString,
                        ExpirationDate = expirationDate,
                    }
                };

                networks = new[] { fbData, deviceData };
            }
            else
            {
                networks = new[] { deviceData };
            }

            var request = new RocketIdentifyRequest
            {
                Ids = networks,
            };

            // The handle is kept so that a later Authenticate can cancel this request.
            s_authenticationHandle = TalvirioCore.Api.IdentifyRocketAccount(request, new TalvirioHandler(OnIdentifySuccess, OnIdentifyError, OnIdentifyTimeout));
        }

        private static void OnIdentifyTimeout(ErrorResponse obj)
        {
            // AuthenticationState stays Authenticating through the retry, so saves go on being
            // held.
            s_authenticationHandle = null;
            UnityRunner.Instance.StartCoroutine(WaitForUserInitialization());
        }

        private static void OnIdentifyError(ErrorResponse obj)
        {
            s_authenticationHandle = null;

            Debug.LogError(obj.Code + " " + obj.Error);
            // 400 marks the account Invalid, which makes the setters ignore later values. Any
            // other code returns to NotAuthenticated, so the next save calls Authenticate.
            AuthenticationState = obj.Code == 400 ? State.Invalid : State.NotAuthenticated;
        }

        private static void OnIdentifySuccess(ITalvirioResponse obj)
        {
            s_authenticationHandle = null;

            if (!(obj is RocketNetworkResponse))
            {
                Debug.LogError("Unrecognized response to RocketIdentify: " + obj.GetType());
                AuthenticationState = State.NotAuthenticated;
                return;
            }

            var response = (RocketNetworkResponse) obj;

            // Data is merged while the state is still Authenticating. Any save InitializeGameData
            // requests here therefore takes the Authenticating branch of
            // CheckAuthenticationAndSave.
            UpdateNetworkData(response);

            AuthenticationState = State.Authenticated;

            SendDeviceRegistration();
        }

        #endregion

        #region Device

        /// <summary>
        /// Registration happens only after a successful identify, and is skipped when there is no
        /// push handler or no device token.
        /// </summary>
        private static void SendDeviceRegistration()
        {
            if (PushHandler.Instance == null)
            {
                return;
            }

            var pushToken = PushHandler.Instance.DeviceToken;
            if (string.IsNullOrEmpty(pushToken))
            {
                return;
            }

            var request = new DeviceRegisterRequest
            {
                PushToken = pushToken,
                AppVersion = PlatformConstants.GAME_VERSION,
                AppPlatform = "android"
            };
            TalvirioCore.Api.RegisterDevice(request, new TalvirioHandler(OnRegisterSuccess, OnRegisterError, OnRegisterError));
        }

        /// <summary>
        /// Serves both error and timeout. A code equal to int.MinValue returns without logging.
        /// </summary>
        private static void OnRegisterError(ErrorResponse obj)
        {
            if (obj.Code == int.MinValue)
            {
                return;
            }

            Debug.LogError(obj.Code + " " + obj.Error);
        }

        private static void OnRegisterSuccess(ITalvirioResponse obj)
        {
            if (!(obj is DeviceRegisterResponse))
            {
                Debug.LogError("Unrecognized response to DeviceRegister: " + obj.GetType());
                return;
            }

            var response = (DeviceRegisterResponse) obj;

            // The server-assigned id replaces any cached installation id and is written back to
            // the cache.
            RocketNetwork.InstalationId = response.Id;

            TalvirioCore.Log("Registered device token: " + response.PushToken + " to installation id: " + RocketNetwork.InstalationId);
            
            TalvirioCore.Cache.UpdateInstallationId(RocketNetwork.InstalationId);
        }

        #endregion

        #region Save/Load

        public static bool PayerStatus
        {
            // Reads the aggregate spend across all games, so spending in any game counts; false
            // while NetworkData is missing.
            get { return TotalSpend > 0.0f; }
        }

        public static float TotalSpend
        {
            // The getter reads the aggregate NetworkData, but the setter raises this game's
            // GameData. The two meet again only when a response runs UpdateNetworkData.
            get { return NetworkData != null ? NetworkData.TotalSpend : 0.0f; }
            set
            {
                if (AuthenticationState == State.Invalid)
                {
                    return;
                }

                // Before authentication the value itself is dropped; only authentication or a held
                // save is triggered. The later InitializeGameData merge takes local user stats
                // instead.
                if (AuthenticationState != State.Authenticated)
                {
                    CheckAuthenticationAndSave();
                    return;
                }

                // Equal values are ignored as well, so no save is sent unless the value grows.
                if (value <= GameData.TotalSpend) //Don't decrement the money either
                {
                    return;
                }

                GameData.TotalSpend = value;

                CheckAuthenticationAndSave();
            }
        }

        public static int VipTier
        {
            get { return NetworkData != null ? NetworkData.VipTier : 0; }
            set
            {
                if (AuthenticationState == State.Invalid)
                {
                    return;
                }

                if (AuthenticationState != State.Authenticated)
                {
                    CheckAuthenticationAndSave();
                    return;
                }

                if (value <= GameData.VipTier)
                {
                    return;
                }

                GameData.VipTier = value;

                CheckAuthenticationAndSave();
            }
        }

        public static int Level
        {
            // With no network data, level defaults to 1, while spend and VIP tier default to 0.
            get { return NetworkData != null ? NetworkData.Level : 1; }
            set
            {
                if (AuthenticationState == State.Invalid)
                {
                    return;
                }

                if (AuthenticationState != State.Authenticated)
                {
                    CheckAuthenticationAndSave();
                    return;
                }

                if (value <= GameData.Level)
                {
                    return;
                }

                GameData.Level = value;

                CheckAuthenticationAndSave();
            }
        }

        /// <summary>
        /// Routes by state: NotAuthenticated starts authentication, Authenticating defers to
        /// HoldSaveForConnection, and Authenticated sends the current GameData. Invalid matches no
        /// case and does nothing.
        /// </summary>
        private static void CheckAuthenticationAndSave()
        {
            switch (AuthenticationState)
            {
                case State.NotAuthenticated:
                    Authenticate();
                    break;
                case State.Authenticating:
                    if (!s_holdingSaveForInit)
                    {
                        s_holdingSaveForInit = true;
                        UnityRunner.Instance.StartCoroutine(HoldSaveForConnection());
                    }
                    break;
                case State.Authenticated:
                    //Dump some saves if we have too many
                    if (s_pendingSaves.Count > MaxSavesPending)
                    {
                        // Cancels and drops the oldest pending save; with 9 pending this leaves 8
                        // before the new one is added.
                        s_pendingSaves.First.Value.Invoke("too many saves pending!");
                        s_pendingSaves.RemoveFirst();
                    }

                    var request = new RocketSaveRequest
                    {
                        TotalSpend = RocketNetwork.GameData.TotalSpend,
                        Level = RocketNetwork.GameData.Level,
                        VipTier = RocketNetwork.GameData.VipTier,
                    };

                    // The callbacks are created before SaveRocketAccount returns its handle. The
                    // container lets them remove that handle from s_pendingSaves once it is
                    // stored.
                    var saveHandleContainer = new SaveHandleContainer();

                    var successHandler = new System.Action<ITalvirioResponse>(response => OnSaveSuccess(saveHandleContainer, response));
                    var failureHandler = new System.Action<ErrorResponse>(error => OnSaveFailure(saveHandleContainer, error));
                    saveHandleContainer.SaveHandle = TalvirioCore.Api.SaveRocketAccount(request, new TalvirioHandler(successHandler, failureHandler, failureHandler));
                    s_pendingSaves.AddLast(saveHandleContainer.SaveHandle);

                    break;
            }
        }

        /// <summary>
        /// Mutable box holding one save's handle, filled in after the request is made.
        /// </summary>
        private sealed class SaveHandleContainer
        {
            public TalvirioCancelable SaveHandle { get; set; }
        }

        /// <summary>
        /// Waits with exponential backoff while authentication runs. It saves only if the attempt
        /// ends Authenticated, so after a failed or Invalid attempt the held save is dropped. The
        /// save sends GameData as it stands then.
        /// </summary>
        private static System.Collections.IEnumerator HoldSaveForConnection()
        {
            var retries = 0;
            while (AuthenticationState == State.Authenticating)
            {
                TalvirioCore.Log("Holding save for authentication");
                yield return new WaitForSeconds(TalvirioCore.CalculateExponentialBackoff(++retries));
            }

            if (AuthenticationState == State.Authenticated)
            {
                CheckAuthenticationAndSave();
            }
        }

        /// <summary>
        /// Receives both errors and timeouts. On 401 or 403, every remaining pending save and any
        /// refresh are cancelled, and authentication restarts if the state is still Authenticated.
        /// Other codes are logged unless they equal int.MinValue.
        /// </summary>
        private static void OnSaveFailure(SaveHandleContainer container, ErrorResponse obj)
        {
            s_pendingSaves.Remove(container.SaveHandle);
            if (obj.Code == 401 || obj.Code == 403)
            {
                TalvirioCore.Log(obj.Error);

                foreach (var handle in s_pendingSaves)
                {
                    if (null != handle)
                    {
                        handle.Invoke("authentication error");
                    }
                }

                s_pendingSaves.Clear();

                if (s_refreshRequest != null)
                {
                    s_refreshRequest.Invoke("authentication error");
                }

                if (RocketNetwork.AuthenticationState != State.Authenticated)
                {
                    return;
                }

                // The state is reset first because Authenticate returns early for a non-Facebook
                // user in any other state.
                RocketNetwork.AuthenticationState = State.NotAuthenticated;
                RocketNetwork.Authenticate();
            }
            else if (obj.Code != int.MinValue)
            {
                UnityEngine.Debug.LogError(obj.Code + " " + obj.Error);
            }
        }

        private static void OnSaveSuccess(SaveHandleContainer container, ITalvirioResponse obj)
        {
            s_pendingSaves.Remove(container.SaveHandle);

            if (!(obj is RocketNetworkResponse))
            {
                Debug.LogError("Unrecognized response to RocketSave: " + obj.GetType());
                return;
            }

            var response = (RocketNetworkResponse) obj;

            UpdateNetworkData(response);
        }

        /// <summary>
        /// Runs only when Authenticated with no refresh or save outstanding, so a refresh is not
        /// started while a save is pending.
        /// </summary>
        public static void Refresh()
        {
            if (AuthenticationState != State.Authenticated || s_refreshRequest != null || s_pendingSaves.Count > 0)
            {
                return;
            }
            
            s_refreshRequest = TalvirioCore.Api.GetRocketAccount(new TalvirioHandler(OnRefreshSuccess, OnRefreshFailure, OnRefreshFailure));
        }

        /// <summary>
        /// Only 401 triggers cancellation and reauthentication here; 403 is just logged. The
        /// refresh handle was cleared above, so there is none to cancel.
        /// </summary>
        private static void OnRefreshFailure(ErrorResponse obj)
        {
            s_refreshRequest = null;

            if (obj.Code == 401)
            {
                TalvirioCore.Log(obj.Error);

                foreach (var handle in s_pendingSaves)
                {
                    if (null != handle)
                    {
                        handle.Invoke("authentication error");
                    }
                }

                s_pendingSaves.Clear();

                if (RocketNetwork.AuthenticationState != State.Authenticated)
                {
                    return;
                }

                RocketNetwork.AuthenticationState = State.NotAuthenticated;
                RocketNetwork.Authenticate();
            }
            else if (obj.Code != int.MinValue)
            {
                UnityEngine.Debug.LogError(obj.Code + " " + obj.Error);
            }
        }

        private static void OnRefreshSuccess(ITalvirioResponse obj)
        {
            s_refreshRequest = null;

            if (!(obj is RocketNetworkResponse))
            {
                Debug.LogError("Unrecognized response to RocketSave: " + obj.GetType());
                return;
            }

            var response = (RocketNetworkResponse) obj;

            UpdateNetworkData(response);
        }

        /// <summary>
        /// Shared by the identify, save and refresh success paths. It stores the session token and
        /// id, rebuilds GameData and NetworkData, then caches the id and the aggregate.
        /// </summary>
        private static void UpdateNetworkData(RocketNetworkResponse response)
        {
            RocketNetwork.SessionToken = response.SessionToken;
            RocketNetwork.Id = response.Id;
            UpdateNetworkGameData(response.NetworkData);

            TalvirioCore.Cache.UpdateRocketId(RocketNetwork.Id);
            TalvirioCore.Cache.UpdateNetworkData(NetworkData);
        }

        private static void UpdateNetworkGameData(Dictionary<string, NetworkGameData> networkGameData)
        {
            // Assigned before both steps because each reads it. InitializeGameData may also
            // request a save.
            AllGameData = networkGameData;

            InitializeGameData();
            MergeNetworkData();
        }

        /// <summary>
        /// Takes the maximum of local user stats and this game's server record, keyed by
        /// TalvirioCore.Config.AppId; local level 12 and remote level 10 give 12. A save is
        /// requested when any merged field beats the server value, or when the server has no record
        /// for this app.
        /// </summary>
        private static void InitializeGameData()
        {
            var user = UserManager.Instance.User;
            var localGameData = new NetworkGameData
            {
                TotalSpend = user.Stats != null ? (float) user.Stats.TotalSpend : 0.0f,
                VipTier = user.CalculateVIPTier(),
                Level = user.Level.LevelNum
            };

            if (AllGameData.ContainsKey(TalvirioCore.Config.AppId))
            {
                var remoteGameData = AllGameData[TalvirioCore.Config.AppId];
                GameData = new NetworkGameData
                {
                    TotalSpend = System.Math.Max(localGameData.TotalSpend, remoteGameData.TotalSpend),
                    Level = System.Math.Max(localGameData.Level, remoteGameData.Level),
                    VipTier = System.Math.Max(localGameData.VipTier, remoteGameData.VipTier),
                };

                if (RocketNetwork.GameData.TotalSpend > remoteGameData.TotalSpend
                    || RocketNetwork.GameData.Level > remoteGameData.Level
                    || RocketNetwork.GameData.VipTier > remoteGameData.VipTier)
                {
                    RocketNetwork.CheckAuthenticationAndSave();
                }
            }
            else
            {
                RocketNetwork.GameData = localGameData;
                RocketNetwork.CheckAuthenticationAndSave();
            }
        }

        private static void MergeNetworkData()
        {
            var networkData = new NetworkGameData();
            // Spend is summed while level and VIP tier take the maximum. Games with spend 5 and 3
            // and levels 4 and 9 give spend 8 and level 9.
            foreach (var kvp in AllGameData)
            {
                var gameData = kvp.Value;
                networkData.TotalSpend += gameData.TotalSpend;
                networkData.Level = System.Math.Max(gameData.Level, networkData.Level);
                networkData.VipTier = System.Math.Max(gameData.VipTier, networkData.VipTier);
            }

            RocketNetwork.NetworkData = networkData;
        }

        #endregion
    }
}
