/*
 * Keeps experience points in step between the in-memory user and a Parse-stored user record tied
 * to Facebook. LoadUser keeps the loaded record in FacebookUser and raises local Exp to match it;
 * SaveUser compares against that record, writes a higher Exp back as JSON, sets profile fields and
 * saves asynchronously. SaveUser does nothing until FacebookUser is set.
 */
using Serialization;
using Newtonsoft.Json;
using System;
using Parse;

public class FBParseSyncPersistence : ParsePersistence
{
    public static FBParseSyncPersistence FromParsePersistence(ParsePersistence persistence, Engine.User facebookUser)
    {
        return new FBParseSyncPersistence()
        {
            ParseUser = persistence.ParseUser,
            FacebookUser = facebookUser,
        };
    }

    public Engine.User FacebookUser;

    override public void SaveUser(Engine.User user, System.Action onComplete)
    {
        // Nothing to compare against, so the save is skipped and onComplete is never called.
        if (user == null || FacebookUser == null)
        {
            return;
        }

        // A lower local Exp must not overwrite a record that already carries a Facebook email;
        // this path also returns without calling onComplete.
        if (user.Exp < FacebookUser.Exp
            && ParseUser.ContainsKey("fb_email")
            && !String.IsNullOrEmpty(ParseUser.Get<string>("fb_email")))
        {    
            return;
        }

        // Only a higher local Exp is copied onto FacebookUser and reserialized into "json"; equal
        // Exp skips this but still saves the flags below.
        if (user.Exp > FacebookUser.Exp) {
            FacebookUser.Exp = user.Exp;
            string jsonUserString = UnitySerializer.JSONSerialize(FacebookUser.ToSerializableCopy());

            if (string.IsNullOrEmpty(jsonUserString))
                throw new Exception("Failed to serialize user into JSON");

            ParseUser["json"] = jsonUserString;
        }

        ParseUser ["mobileUser"] = true;
        if (Facebook.Unity.FB.IsLoggedIn && FacebookManager.Instance.LocalUser != null) {
            if (string.IsNullOrEmpty(FacebookManager.Instance.LocalUser.Email) == false) {
                ParseUser ["fb_email"] = FacebookManager.Instance.LocalUser.Email;
            }
            if (string.IsNullOrEmpty(FacebookManager.Instance.LocalUser.FirstName) == false) {
                ParseUser ["fb_name"] = FacebookManager.Instance.LocalUser.FirstName;
            }
        }

        ParseUser.SaveAsync().ContinueWith(t =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
            UnityEngine.Debug.Log("Saved user EXP to Parse");
        });
    }

	override public void LoadUser(System.Action<Engine.User> onComplete)
	{
        // The stored user is kept in FacebookUser for later SaveUser comparisons; when its Exp is
        // higher, the in-memory user takes it and is checked for level-up.
        base.LoadUser(u => {
            FacebookUser = u;
            if (FacebookUser == null || UserManager.Instance.User == null)
            {
                if (onComplete != null)
                {
                    // Callers receive null both when nothing was loaded and when no in-memory user
                    // exists yet.
                    onComplete(null);
                }
                return;
            }
            if (FacebookUser.Exp > UserManager.Instance.User.Exp) {
                UserManager.Instance.User.Exp = FacebookUser.Exp;
                UserManager.Instance.User.CheckLevelUp(true);
            }

            if (onComplete != null)
            {
                onComplete(u);
            }
            return;
        });
	}
}
