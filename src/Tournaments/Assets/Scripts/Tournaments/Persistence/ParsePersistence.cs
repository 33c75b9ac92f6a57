using System.Linq;
using Serialization;
using UnityEngine;
using System;
using Parse;

/// <summary>
/// Uses the same JSON-under-"json" scheme as BelveTecPersistence, built on Parse SDK tasks.
/// </summary>
public class ParsePersistence : IPersistence
{
    public ParsePersistence() {}

    public ParseUser ParseUser { get; protected set; }
    private static string JsonKey = "json";

    virtual public void SaveUser(Engine.User user, Action onComplete)
    {
        if (ParseUser == null)
        {
            Debug.LogError("Unable to save user to parse because the user is not logged into FB");
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        string jsonUserString = UnitySerializer.JSONSerialize(user.ToSerializableCopy());

        if (string.IsNullOrEmpty(jsonUserString))
            throw new Exception("Failed to serialize user into JSON");

        ParseUser[JsonKey] = jsonUserString;

        // The continuation runs whether the save faulted or not, and on a task thread.
        // AddDelayedAction is what moves onComplete off that thread.
        ParseUser.SaveAsync().ContinueWith(t =>
        {
            UserManager.Instance.AddDelayedAction(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        });
    }

    virtual public void LoadUser(Action<Engine.User> onComplete)
    {
        if ( !Facebook.Unity.FB.IsLoggedIn ) {
            Debug.LogError("Not logged into Facebook");
            onComplete(null);
            return;
        }

        // Login to Parse using the Facebook account
        ParseFacebookUtils.LogInAsync(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, 
                                      Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, 
                                      Facebook.Unity.AccessToken.CurrentAccessToken.ExpirationTime).ContinueWith(u=>
        {
            if (u.IsFaulted) {               
                Debug.Log("Parse Login task IsFaulted");
                // u.Exception is an AggregateException, so each inner exception is logged
                // separately.
                foreach (var e in u.Exception.InnerExceptions) {
                    Debug.LogError("Parse Login Async Exception: " + e.Message);
                    Debug.LogError(e.StackTrace);
                }
                UserManager.Instance.AddDelayedAction(() => onComplete(null));
            }  
            else if ( u.IsCanceled ) {
                Debug.Log("Parse Login Aysnc task was cancelled");
                UserManager.Instance.AddDelayedAction(() => onComplete(null));
            }else {
                // We want this check to happen on the main thread. LogInAsync will run with a system thread,
                // and Unity's HTTPClient object has a concurrent execution issue that can trigger an exception
                // if I don't move it back onto the main thread. Or at least, attempting to avoid that exception
                // instead triggers a hard crash...
                System.Threading.Tasks.Task<ParseUser> taskResult = u;
                UserManager.Instance.AddDelayedAction(()=>{
                    // Result does not block here, because the task has already completed without
                    // fault or cancellation.
                    ParseUser = taskResult.Result;

                    // ParseUser is set before the key check so that a new account can be saved to
                    // afterwards.
                    if (!ParseUser.ContainsKey(JsonKey))
                    {
                        // The parse user is new...
                        onComplete(null);
                        return;
                    }
                    
                    Debug.Log("Got a user back from parse");
                    var jsonUser = ParseUser.Get<string>(JsonKey);
                    var user = UnitySerializer.JSONDeserialize<Engine.User>(jsonUser);
                    onComplete(user);
                });
            }
        });
    }
}
