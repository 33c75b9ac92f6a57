/*
 * Sends Parse cloud-function calls and hands their results back on Unity's main thread. If Parse
 * is not initialized yet, requests are queued and Update replays them one per frame. Update also
 * runs callbacks that background task continuations queue through QueueForMainThread. A completion
 * and a timeout coroutine both check the shared timeoutStatuses map under its lock, so only the
 * first to arrive reports the request. Reachability is polled once a second and used to choose
 * between NetworkFailure and NotConnected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

using Parse;

public sealed class ParseRequestManager : MonoBehaviour 
{  
  public enum StatusCode
  {
      Success,
      NetworkFailure,
      NotConnected,
      Timeout,
  }
  
  /// <summary>
  /// Seconds before a request counts as timed out when StartTimeoutCheck gets no positive value.
  /// </summary>
  private const float DefaultTimeout = 5.0f;
  
  private NetworkReachability internetReachability;
  private object nextRequestIdLock;
  private int nextRequestId = 0;
  /// <summary>
  /// Written per request in StartTimeoutCheck.
  /// </summary>
  private Dictionary<int, DateTime> requestTimestamps;
  /// <summary>
  /// Key present with false means the request is pending; true means it timed out; no key means it
  /// completed. Guarded by timeoutStatusesLock.
  /// </summary>
  private Dictionary<int, bool> timeoutStatuses;
  private object timeoutStatusesLock;
  
  private Queue<Action> mainThreadQueue;
  
  private DynamicParseInitializeBehaviour initializationBehaviour;

  // For making requests before initialization has completed.
  private Queue<DeferredRequest> deferredRequests;
  /// <summary>
  /// Keys are the function name, a space and the unique id, so a repeat of a pending pair is
  /// dropped before it is queued.
  /// </summary>
  private HashSet<string> deferredRequestIds;
  private struct DeferredRequest {
    private readonly string m_requestId;
    private readonly Dictionary<string, object> m_requestArgs;
    private readonly Action<Dictionary<string, object> > m_onSuccess;
    private readonly Action<StatusCode> m_onFailure;
    private readonly string m_requestUniqueId;
    
    public DeferredRequest(string requestId, Dictionary<string, object> requestArgs, Action<Dictionary<string, object> > onSuccess, Action<StatusCode> onFailure, string requestUniqueId) {
      m_requestId = requestId;
      m_requestArgs = requestArgs;
      m_onSuccess = onSuccess;
      m_onFailure = onFailure;
      m_requestUniqueId = requestUniqueId;
    }
    
    public string RequestId { get { return m_requestId; } }
    public Dictionary<string, object> RequestArgs { get { return m_requestArgs; } }
    public Action<Dictionary<string, object> > OnSuccess { get { return m_onSuccess; } }
    public Action<StatusCode> OnFailure { get { return m_onFailure; } }
    public string RequestUniqueId { get { return m_requestUniqueId; } }
  }

  public NetworkReachability InternetReachability
  {
    get { return internetReachability; }
  }
  
  public bool IsInitialized
  {
    get { 
      return initializationBehaviour != null && initializationBehaviour.Initialized;
    }
  }

  /// <summary>
  /// Creates every collection and lock here, before Start or any SendRequest call can touch them.
  /// </summary>
  private void Awake() {
    nextRequestIdLock = new object();
    timeoutStatusesLock = new object();
    timeoutStatuses = new Dictionary<int, bool>();
    requestTimestamps = new Dictionary<int, DateTime>();
    mainThreadQueue = new Queue<Action>();
    internetReachability = Application.internetReachability;
    deferredRequests = new Queue<DeferredRequest>();
    deferredRequestIds = new HashSet<string>();
  }

  private void Start()
  {
    StartCoroutine(PollInternetReachability());
    StartCoroutine(VerifyInitialization());
  }

  /// <summary>
  /// Caches Application.internetReachability, refreshed every second, so background continuations
  /// read this field rather than the Unity API.
  /// </summary>
  private System.Collections.IEnumerator PollInternetReachability() {
    while (true) {
      yield return new WaitForSeconds(1);
      internetReachability = Application.internetReachability;
    }
  }

  /// <summary>
  /// Looks for the initializer object once a second and stops at the first one found; IsInitialized
  /// then follows that object's Initialized flag.
  /// </summary>
  private System.Collections.IEnumerator VerifyInitialization() {
    while (true) {
      initializationBehaviour = (DynamicParseInitializeBehaviour)UnityEngine.Object.FindObjectOfType(typeof(DynamicParseInitializeBehaviour));
      if (initializationBehaviour != null) {
        yield break;
      }
      yield return new WaitForSeconds(1);
    } 
  }
  
  private void Update() {
    lock (mainThreadQueue) {
      if (mainThreadQueue.Count > 0) {
        // The count is taken before the loop, so actions queued while this batch runs wait until
        // the next frame.
        for (int iter = mainThreadQueue.Count, i = 0; mainThreadQueue.Count > 0 && i < iter; i++) {
          Action action = mainThreadQueue.Dequeue();
          action();
        }
      }
    }
    
    if (IsInitialized) {
      // Dispatch deferred requests if initialization is complete.
      if (deferredRequests.Count > 0) {
        // Only one deferred request is replayed per frame; ten queued requests take ten frames.
        DeferredRequest deferredRequest = deferredRequests.Dequeue();
        deferredRequestIds.Remove(deferredRequest.RequestId + " " + deferredRequest.RequestUniqueId);
        SendRequest(deferredRequest.RequestId, deferredRequest.RequestArgs, deferredRequest.OnSuccess, deferredRequest.OnFailure, deferredRequest.RequestUniqueId);
      }
    }
  }

  public void SendRequest(string requestIdString, Dictionary<string, object> args, Action<Dictionary<string, object> > onSuccess, Action<StatusCode> onFailure, string requestUniqueId = "")
  {
    if (! IsInitialized) {
      // A second call with the same name and unique id while the first is still deferred is
      // ignored, and its callbacks are never called.
      if (! deferredRequestIds.Contains(requestIdString + " " + requestUniqueId)) {
        deferredRequests.Enqueue(new DeferredRequest(requestIdString, args, onSuccess, onFailure, requestUniqueId));
        deferredRequestIds.Add(requestIdString + " " + requestUniqueId);
      }
      return;
    }
    
    // The timeout clock starts before the cloud call, so it also counts time spent queuing the
    // task.
    int requestId = StartTimeoutCheck(requestIdString, onFailure);
    
    // The continuation may run off the main thread, so both callbacks are queued for Update rather
    // than called here.
    ParseCloud.CallFunctionAsync<Dictionary<string, object> >(requestIdString, args).ContinueWith(t =>
    {   
      StatusCode requestStatus = HasSucceeded(t, requestId, requestIdString);
      if (requestStatus == StatusCode.Success)
      {
        // On timeout nothing is queued, because TimeoutCoroutine has already called onFailure with
        // Timeout.
        QueueForMainThread(delegate { onSuccess(t.Result); });
      }
      else if (requestStatus != StatusCode.Timeout)
      {
        // An exception will be thrown as a result, so handle the failure appropriately.
        QueueForMainThread(delegate { onFailure(requestStatus); }); 
      }
    });
    
  }
  
  // Used to make sure the task hasn't timed out, and to check to see if the network is available.
  private StatusCode HasSucceeded(Task task, int requestId, string descriptor = "Unknown")
  {
    // Check to see if we've timed out.
    lock (timeoutStatusesLock)
    {
      // Removing the entry under the lock marks the request completed, so a later TimeoutCoroutine
      // finds no key and exits without reporting.
      if (!timeoutStatuses.ContainsKey(requestId) || timeoutStatuses[requestId])
      {
        QueueForMainThread(delegate {
          Debug.LogWarning(string.Format("Request ID: {0} has already timed out before this completion!", requestId));
        });
        return StatusCode.Timeout;
      }
      else
      {
        timeoutStatuses.Remove(requestId); // Clean up for a completed request.
      }
    }
    
    if (task.IsFaulted)
    {
      QueueForMainThread(delegate {
        foreach (Exception e in task.Exception.InnerExceptions)
        {
          // May be a ParseException
          ParseException pe = e as ParseException;
          if (pe != null)
          {
            Debug.LogWarning (string.Format("{0} task failed - {1}", descriptor, pe.Message));
          }
        }
      });
      // Faults and cancellations become NotConnected when the last polled reachability was
      // NotReachable, and NetworkFailure otherwise.
      return InternetReachability != NetworkReachability.NotReachable ? StatusCode.NetworkFailure : StatusCode.NotConnected;
    }
    if (task.IsCanceled)
    {
      QueueForMainThread(delegate {
        Debug.LogWarning(string.Format("{0} task canceled???", descriptor));
      });
      return InternetReachability != NetworkReachability.NotReachable ? StatusCode.NetworkFailure : StatusCode.NotConnected;
    }
    
    return StatusCode.Success;
  }

  private int StartTimeoutCheck(string requestIdString, Action<StatusCode> onTimeout, float timeoutSeconds = -1f)
  {
    if (timeoutSeconds <= 0)
    {
      timeoutSeconds = DefaultTimeout;
    }
    
    int requestId;
    lock (nextRequestIdLock)
    {
      // Ids start at 1 and increase by one per request.
      requestId = ++nextRequestId;
    }
    lock (timeoutStatusesLock)
    {
      timeoutStatuses[requestId] = false;
    }
    requestTimestamps[requestId] = DateTime.UtcNow;

    StartCoroutine(TimeoutCoroutine(requestId, onTimeout, timeoutSeconds));
    
    return requestId;
  }

  private System.Collections.IEnumerator TimeoutCoroutine(int requestId, Action<StatusCode> onTimeout, float timeoutSeconds)
  {
    // WaitForSeconds counts scaled game time, so the timeout stretches when Time.timeScale is
    // below 1.
    yield return new WaitForSeconds(timeoutSeconds);
    lock (timeoutStatusesLock)
    {
      if (!timeoutStatuses.ContainsKey(requestId))
      {
        // Task was completed already.
        yield break;
      }
      
      // Marks the request as timed out so a later completion returns Timeout and does not call any
      // callback.
      timeoutStatuses[requestId] = true; // Timeout occurred.
      onTimeout(StatusCode.Timeout);
    }
  }

  
  /// <summary>
  /// Locks the same queue that Update drains, so background threads can add actions while the main
  /// thread reads.
  /// </summary>
  private void QueueForMainThread(Action mainThreadAction)
  {
    lock (mainThreadQueue)
    {
      mainThreadQueue.Enqueue(mainThreadAction);
    }
  }
}
