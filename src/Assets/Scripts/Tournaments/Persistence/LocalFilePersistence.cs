using System.Linq;
using System.Collections.Generic;
using Serialization;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;


/// <summary>
/// Saves are handed to a background thread that rotates through DATA_FILES. Credits and Exp are
/// also written to Mini.dat so that a stale blob can be partly repaired on load.
/// </summary>
public class LocalFilePersistence : IPersistence
{
	public static List<string> DATA_FILES = new List<string> () { "User4.dat", "User5.dat", "User6.dat" };
	public static string BACKUP_DATA_FILE = "Backup.dat";
	public static string MINI_DATA_FILE = "Mini.dat";
    public static string DataPath = string.Empty;

    int saveCount = 0;
	int saveFailReports = 0;
	int saveSuccessReports = 0;
	int saveRecoveredReports = 0;
	int failCommits = 0;
	int saveCycle = 0;
	bool lastSaveWasFailure = false;
	Thread SaveThread;
	object SaveLock;
	Engine.User UserToSave;
	Action SaveCompleteAction;
	Exception LastSaveError;

	/// <summary>
	/// SaveLock is only created when this queued action runs. SaveUser locks on it, so it must not
	/// be called before then.
	/// </summary>
	public LocalFilePersistence() {
		UnityRunner.QueueActionStatic(()=>{
			SaveLock = new object();
			SaveThread = new Thread(new ThreadStart(SaveThreadLogic));
			SaveThread.IsBackground = true;
			SaveThread.Start();
		});
	}

	/// <summary>
	/// If persistentDataPath comes back empty, the path is read from the Android activity's
	/// getFilesDir instead.
	/// </summary>
	static LocalFilePersistence() {
		UnitySerializer.Verbose = true;
        
		DataPath = UnityEngine.Application.persistentDataPath;
        if (String.IsNullOrEmpty(DataPath))
        {
            UnityEngine.AndroidJavaClass jUnityPlayer = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            UnityEngine.AndroidJavaObject jActivity = jUnityPlayer.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
            UnityEngine.AndroidJavaObject jBundle = jActivity.Call<UnityEngine.AndroidJavaObject>("getFilesDir");

            DataPath = jBundle.Call<string>("getAbsolutePath", new object[0]);
        }
	}

	public void SaveThreadLogic ()
	{
		while (true) {
			// The thread polls once a second and keeps only the latest queued user. Several
			// SaveUser calls within one interval therefore collapse into a single write.
			Thread.Sleep (1000);
			Engine.User user = null;
			Action onComplete = null;
			lock (SaveLock) {
				user = UserToSave;
				UserToSave = null;
				onComplete = SaveCompleteAction;
				SaveCompleteAction = null;
			}
			if (user != null) {
				bool success = false;
				try {
					// The index advances before the write, so the files are written in the order
					// User5, User6, User4, User5 and so on. The other two files keep older copies.
					saveCycle = (saveCycle + 1)%DATA_FILES.Count;
					UnitySerializer.SerializeToFile (user, GetSaveFile(user));
					++saveCount;
					// After more than 100 saves, a backup is tried on every save. saveCount resets
					// when a backup succeeds, or at 151 even if backups keep failing, which pauses
					// attempts for another 100 saves.
					if (saveCount > 100) {
						if (BackupSave(user)) {
							saveCount = 0;
						} else if (saveCount > 150) {
							saveCount = 0;
						}
					}
					MiniSave(user);
					success = true;
				}
				catch(Exception exc) {
					// This is set before the report cap is checked, so a later recovery is still
					// noticed after the three failure reports are used up.
					lastSaveWasFailure = true;
					//save failed
					if (saveFailReports < 3) {
						++saveFailReports;
						lock (SaveLock) {
							// The error is handed over to SaveUser, which logs and reports it on
							// its next call.
							LastSaveError = exc;
						}
						int blobLength = JsonConvert.SerializeObject (user).Length;
						UnityRunner.QueueActionStatic(()=>{
							StatsManager.Instance.LogEvent("Blob_Save_Failed", new Dictionary<string, object>(){{"userObjectSize", blobLength},{"saveCycle", saveCycle}});
						});
					}
				}

				//save success - 3 reports
				if (success && saveSuccessReports < 3) {
					++saveSuccessReports;
					int blobLength = JsonConvert.SerializeObject (user).Length;
					UnityRunner.QueueActionStatic(()=>{
						StatsManager.Instance.LogEvent("Blob_Save_Succeeded", new Dictionary<string, object>(){{"userObjectSize", blobLength},{"saveCycle", saveCycle}});
					});
				}
				//save recovery - 3 reports
				if (success) {
					if (lastSaveWasFailure && saveRecoveredReports < 3) {
						//save succeed after previous failue 
						++saveRecoveredReports;
						int blobLength = JsonConvert.SerializeObject (user).Length;
						UnityRunner.QueueActionStatic(()=>{
							StatsManager.Instance.LogEvent("Blob_Save_Recovered", new Dictionary<string, object>(){{"userObjectSize", blobLength},{"saveCycle", saveCycle}});
						});
					}
					lastSaveWasFailure = false;
				}

				// The callback runs whether or not the write succeeded. It is marshalled through
				// UnityRunner instead of running on this thread.
				if (onComplete != null) {
					UnityRunner.QueueActionStatic(()=>{onComplete();});
				}
			}
		}
	}

	public void SaveUser (Engine.User user, System.Action onComplete)
	{
        if ( null == user ) {
			if (onComplete != null) {
				onComplete();
			}
			return;
        }

		user.PrepForSave ();

		// The save thread receives the result of ToSavableDeepCopy, never the caller's user
		// object.
		lock (SaveLock) {
			//queue up our item to save... the save thread will pick it up.
			UserToSave = user.ToSavableDeepCopy ();
			// Callbacks accumulate while the queued user is replaced, so every caller is notified
			// after the next write, even if their own user was superseded.
			SaveCompleteAction += onComplete;

			if(LastSaveError != null) {
				UnityEngine.Debug.LogWarning("SaveUser exception: " + LastSaveError.ToString());
				Bugsnag.Notify ( LastSaveError, "SaveUser" );
				LastSaveError = null;
			}
        }
	}

	/// <summary>
	/// Fallback order: the data files, one retry of the data files, Backup.dat, then a fresh user
	/// patched from Mini.dat. It throws only if even that last step fails.
	/// </summary>
	public void LoadUser (System.Action<Engine.User> onComplete)
	{
        Engine.User user = null;

        try
        {
            user = UnitySerializer.DeserializeFromFiles<Engine.User>(DATA_FILES);
			//most important values are always the same, even if others are out of date...
			//it's pretty application specific todo this so we're doing it here
			MiniLoad(user);
			onComplete(user);
			return;
		} 
        catch (Exception exc)
        {
			UnityEngine.Debug.LogError("LoadUser internal exception: " + exc.ToString());
			//load failed
			StatsManager.Instance.QuickEvent("Blob_Load_Failed"); 
		}

        //try again...
        //sometimes we can't initially read the files after a restart, but can if we give it a second...
        try
        {
            user = UnitySerializer.DeserializeFromFiles<Engine.User>(DATA_FILES);	
            //most important values are always the same, even if others are out of date...
            //it's pretty application specific todo this so we're doing it here
            MiniLoad(user); 
            // onComplete is called inside the try, so an exception it throws counts as a load
            // failure and the next fallback calls it again.
            onComplete(user);
            return;
        }
        catch (Exception exc)
        {
            UnityEngine.Debug.LogError("LoadUser retry internal exception: " + exc.ToString());

            //load failed
            StatsManager.Instance.QuickEvent("Blob_Load_Retry_Failed");
        }

        try {
            user = UnitySerializer.DeserializeFromFile<Engine.User>(BACKUP_DATA_FILE);
            // A null backup falls through to a fresh user without logging a failure event.
            if (user != null)
            {
				StatsManager.Instance.QuickEvent("Blob_Load_Backup_Success"); //find out how often the first load fails and this works
                //most important values are always the same, even if others are out of date...
                //it's pretty application specific todo this so we're doing it here
                MiniLoad(user);
                onComplete(user);
		        return;
	        }
        } catch (Exception exc) {
            UnityEngine.Debug.LogError("LoadUser backup exception: " + exc.ToString());

            //load failed
            StatsManager.Instance.QuickEvent("Blob_Load_Backup_Failed");
        }

        //still nothing... create a new user
        try {
            user = new Engine.User();
			//this will only really help us if we saved backups but
			//lost the blob... saving is rare... if it was lost lots
			//after changes we won't be able to recover. it's better
			//than nothing though...
			MiniLoad(user);
			onComplete(user);
			return;
         } catch (Exception exc) {
            UnityEngine.Debug.LogError("Miniload backup exception: " + exc.ToString());

            //load failed
            StatsManager.Instance.QuickEvent("Blob_Load_Backup_Failed");
        }

		throw new Exception("User Load Failed");
	}

	/// <summary>
	/// saveCycle is the index the save thread has just advanced. A null user falls back to the
	/// first file.
	/// </summary>
	private string GetSaveFile(Engine.User user) {
		if (user != null) {
			return DATA_FILES[saveCycle];
		}
		return DATA_FILES[0];
	}

	private void MiniSave(Engine.User user) {
		if (user != null) {
			// The format is "credits,exp", for example "5000,120".
			string save = user.Credits + "," + user.Exp;
			File.WriteAllText(DataPath + "/" + MINI_DATA_FILE, save);
		}
	}

	private bool BackupSave(Engine.User user) {
		string failType = String.Empty;
		try {
			string file = GetSaveFile(user);
			// The file just written is copied to the backup only after it deserializes back to a
			// non-null user.
			Engine.User data = UnitySerializer.DeserializeFromFile<Engine.User> (file);
			if (data != null) {
				UnitySerializer.CopySerializedFile(file, BACKUP_DATA_FILE);
				return true;
			} else {
				failType = "NullData";
				UnityRunner.QueueActionStatic(()=>{
					StatsManager.Instance.ForceUpload();
				});
			}
		} catch (Exception) {
			failType = "Exception";
		}
		++failCommits;
		UnityRunner.QueueActionStatic(()=>{
			Dictionary<string, object> config = new Dictionary<string, object>(){{"count", failCommits.ToString()}, {"failType", failType}};
			StatsManager.Instance.LogEvent("Blob_Backup_Save_Failed", config);
		});

		return false;
	}


	private void MiniLoad(Engine.User user) {
		try {
			if (user != null && File.Exists(DataPath  + "/" + MINI_DATA_FILE)) {
				string load = File.ReadAllText(DataPath + "/" + MINI_DATA_FILE);
				string[] vals = load.Split(',');
				if (vals.Length == 2) {
					// Convert.ToInt64 throws on fractional or malformed text. The outer catch
					// swallows that, leaving the user unchanged.
					double credits = Convert.ToInt64(vals[0]);
					double exp = Convert.ToInt64(vals[1]);
					if (credits != user.Credits || exp != user.Exp) {
						try {
							Dictionary<string, object> config = new Dictionary<string, object>();
							config.Add("hasCredits", user.Credits);
							config.Add("expectedCredits", credits);
							config.Add("hasExp", user.Exp);
							config.Add("expectedExp", exp);
							StatsManager.Instance.LogEvent("MiniDataMismatch", config, false); //log locally, but don't force an upload
						} catch (Exception exc) {
							UnityEngine.Debug.LogException(exc);
						}
					}

					//credits and exp were saved together... 
					//if exp is higher than what we've got and we're pre-max level... we may have saved
					//but failed to save. 
					if (exp > user.Exp && user.Level.LevelNum < Engine.GameConfig.Instance.HighestLevel().LevelNum) {
						Engine.Level nextLevel = Engine.GameConfig.Instance.Levels.Find((Engine.Level l) => {return l.LevelNum == user.Level.LevelNum + 1;});
						double expDelta = nextLevel.RequiredExp - user.Level.RequiredExp;
						double badSaveExpDelta = exp - user.Exp;
						//We should fix the loaded credits if it's: Greater than our tracked amount and less than the expected amount after a level up
						if (badSaveExpDelta < expDelta) {
							//This is the credit delta. How much money would they get if they flipped from one level to the next
							//We should never be farther off than that... hopefully.
							double creditDelta = credits - user.Credits;
							if (creditDelta < 1000000 && creditDelta > 0) {
								user.Credits = credits;
								user.Exp = exp;
								StatsManager.Instance.LogEvent("LoadFromMiniData", new Dictionary<string, object>(){{"CreditDelta", creditDelta.ToString()}});
							}
						}
					}
				}
			}
		} catch (Exception){
		}
	}
}
