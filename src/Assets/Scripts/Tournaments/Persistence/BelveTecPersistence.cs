/*
 * Stores the game user as a JSON string on a remote user record reached through a Facebook login.
 * LoadUser must succeed first, since it is the only place RPUser is set; it logs in with the
 * current Facebook access token and returns the stored user, or null. SaveUser writes a serialized
 * copy into the "json" field and saves it through a coroutine on UnityRunner. A static flag drops
 * new saves while one is in flight. Completion callbacks go through UserManager's delayed actions.
 */
using System.Linq;
using Serialization;
using UnityEngine;
using System;
using BelveTec;

public class BelveTecPersistence : IPersistence
{
    public BelveTecPersistence() {}

    public RPUser RPUser { get; protected set; }
    /// <summary>
    /// Key that holds the serialized user; LoadUser treats a record without it as a new user.
    /// </summary>
    private static string JsonKey = "json";

    /// <summary>
    /// Static, so all instances share it; it is set just before the save coroutine starts and
    /// cleared in that coroutine's callback.
    /// </summary>
    static private bool isSaving = false;
    virtual public void SaveUser(Engine.User user, Action onComplete)
    {
        if (RPUser == null)
        {
            Debug.LogError("Unable to save user to (rocket)parse because the user is not yet logged into FB / loaded from Parse");
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        // fix for overlapping/out-of-order serialization
        if (isSaving)
        {
            // The skipped save is not retried later, yet its callback still runs at once as if it
            // had saved.
            Debug.LogWarning("Already in-progress on a save; ignoring this one.");
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        string jsonUserString = UnitySerializer.JSONSerialize(user.ToSerializableCopy());

        if (string.IsNullOrEmpty(jsonUserString))
            throw new Exception("Failed to serialize user into JSON");

        // This only changes the local record; the server sees it when the Save coroutine below
        // runs.
        RPUser[JsonKey] = jsonUserString;

        isSaving = true;
        UnityRunner.Instance.StartCoroutine(RPUser.Save(() =>
        {
            // Cleared before the callback is queued, so a save requested from onComplete is not
            // dropped.
            isSaving = false;

            UserManager.Instance.AddDelayedAction(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }));
    }

    virtual public void LoadUser(Action<Engine.User> onComplete)
    {
        if ( !Facebook.Unity.FB.IsLoggedIn ) {
            Debug.LogError("Not logged into Facebook");
            // Unlike SaveUser, onComplete is called here without a null check, so callers must
            // pass one.
            onComplete(null);
            return;
        }

        // Login to BelveTec using the Facebook account
        UnityRunner.Instance.StartCoroutine(RPUser.LoginViaFacebook(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, 
            Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, 
            Facebook.Unity.AccessToken.CurrentAccessToken.ExpirationTime, (request, parseUser) =>
            {
                // A failed login and a brand-new user both end in onComplete(null), so the
                // argument alone cannot tell them apart.
                if (!string.IsNullOrEmpty(request.Error) || parseUser == null)
                {
                    Debug.LogError("BelveTec Login task failed: " + request.Error);
                    UserManager.Instance.AddDelayedAction(() => onComplete(null));
                }
                else
                {
                    UserManager.Instance.AddDelayedAction(() =>
                    {
                        // Assigned before the key check, so a later SaveUser also works for a new
                        // user with no stored JSON.
                        RPUser = parseUser;

                        if (!parseUser.ContainsKey(JsonKey))
                        {
                            // The parse user is new...
                            onComplete(null);
                            return;
                        }

                        Debug.Log("Got a user back from (rocket)parse");
                        var jsonUser = parseUser[JsonKey] as string;
                        var user = UnitySerializer.JSONDeserialize<Engine.User>(jsonUser);
                        onComplete(user);
                    });
                }
            }));
    }
}
