/*
 * Shows a player's picture on a tk2dSprite. A player with a Facebook id gets the Facebook image,
 * downloaded by a coroutine and cached in a static dictionary keyed by URL. Without an id, the
 * names You and VIPYou get fixed handling. Any other name gets a sprite from a fallback collection
 * or a remote numbered picture, picked by hashing the name. profilePicId records what is already
 * shown so repeat calls do nothing. Download callbacks first check that the sprite is still active
 * and the player has not changed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class PlayerImage
{
  /// <summary>
  /// Shared by all instances. A failed download stores null, which SetupProfilePicture turns into
  /// the loading image.
  /// </summary>
  public static Dictionary<string, Texture2D> ProfilePictures = new Dictionary<string, Texture2D>();
  
  public tk2dSpriteCollectionData DefaultIconCollection { get; set; }
  public tk2dSpriteCollectionData FallbackFakePlayerIconCollection { get; set; }
  
  public tk2dSprite ProfilePic;
  
  private const int FAKE_PIC_COUNT = 187; // Count of non-landscape fake pics that are in our website
  private static readonly string PROFILE_PIC_URL_BASE = PlatformConstants.REMOTE_BASE + "/ProfilePictures/profile_pic_";
  
  private string Name;
  private string FacebookId;
  private string profilePicId;
  
  public void SetupProfilePic(string name, string facebookId, tk2dSprite profilePic)
  {
    Name = name;
    FacebookId = facebookId;
    ProfilePic = profilePic;
    
    // Don't bother setting the image if we're being destroyed and the image has already changed.
    if (ProfilePic == null || ! ProfilePic.isActiveAndEnabled) {
      return;
    }
    
    if (! String.IsNullOrEmpty(FacebookId)) {
      // The same Facebook id is already showing, so nothing is reloaded.
      if (profilePicId == FacebookId) { return; }

      string pictureUrl = FacebookManager.GenerateFBImageURL(FacebookId);
      if (ProfilePictures.ContainsKey(pictureUrl)) {
        profilePicId = FacebookId;
        SetupProfilePicture(ProfilePictures[pictureUrl]);
      } else {
        // The loading image stays up until the download callback replaces it.
        SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
        UnityRunner.Instance.StartCoroutine(LoadProfilePic(pictureUrl, delegate(Texture2D texture2D) {
          // Don't bother loading the image if we're being destroyed and the image has already changed.
          if (ProfilePic == null || ! ProfilePic.isActiveAndEnabled) {
            return;
          }

          if (texture2D != null) {
            if (! ProfilePictures.ContainsKey(pictureUrl)) {
              ProfilePictures[pictureUrl] = texture2D;
            }
            // If a later call changed the Facebook id, the texture is only cached and the newer
            // picture stays.
            if (FacebookId != facebookId) { return; }
            profilePicId = FacebookId;            
            SetupProfilePicture(texture2D);
          } else {
            SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
            profilePicId = FacebookId;
            if (! ProfilePictures.ContainsKey(pictureUrl)) {
              ProfilePictures[pictureUrl] = null;
            }
          }
        }, delegate() {
          SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
          profilePicId = FacebookId;
          if (! ProfilePictures.ContainsKey(pictureUrl)) {
            ProfilePictures[pictureUrl] = null;
          }
        }));
      }
    } else {
      SetupFakePicture(name);
    }
  }
  
  private void SetupProfilePicture(Texture texture2D)
  {
    // Null stands for a failed or missing picture and falls back to the loading texture.
    if (texture2D == null) {
      SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
      return;
    }

    ProfilePic.gameObject.SetActive(true);
    Renderer sprRenderer = ProfilePic.gameObject.GetComponent<Renderer>();
    sprRenderer.material.mainTexture = texture2D;

    // Reset the image mapping.
    MeshFilter sprMesh = ProfilePic.gameObject.GetComponent<MeshFilter>();
    // Resets the first four UVs of the shared mesh to cover the whole texture; every renderer
    // using that mesh is affected.
    if (sprMesh != null && sprMesh.sharedMesh != null) {
      Vector2[] uv = sprMesh.sharedMesh.uv;
      uv[0] = new Vector2(0, 0);
      uv[1] = new Vector2(1, 0);
      uv[2] = new Vector2(0, 1);
      uv[3] = new Vector2(1, 1);
      sprMesh.sharedMesh.uv = uv;
    }
  }
  
  private void SetupFakePicture(string playerName)
  {
    if (ProfilePic == null) {
      return;
    }

    if (Name == "You") {
      profilePicId = Name;
      SetupProfilePicture(PersistedLogicManager.Instance.profilePicYou);
    } else if (Name == "VIPYou") {
      ProfilePic.gameObject.SetActive(false);
    } else {
      if (profilePicId == Name) { return; }
     
      if (FallbackFakePlayerIconCollection != null) {
        // Gives the same name the same sprite index, always within 0 to Count minus 1.
        int index = Math.Abs((int)CalculateHash(playerName)) % FallbackFakePlayerIconCollection.Count;
        ProfilePic.SetSprite(FallbackFakePlayerIconCollection, index);
      } else {
        // The remainder plus one gives numbers 1 to 187, padded to three digits, so a remainder of
        // 4 becomes 005 and the file profile_pic_005.png.
        string profilePicNumber = (CalculateHash(Name)%FAKE_PIC_COUNT + 1).ToString("000");
        string pictureUrl = PROFILE_PIC_URL_BASE + profilePicNumber + ".png";
        if (ProfilePictures.ContainsKey(pictureUrl)) {
          profilePicId = Name;
          SetupProfilePicture(ProfilePictures[pictureUrl]);
        } else {
          SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
          UnityRunner.Instance.StartCoroutine(LoadProfilePic(pictureUrl, delegate(Texture2D texture2D) {
            // Don't bother loading the image if we're being destroyed and the image has already changed.
            if (ProfilePic == null || ! ProfilePic.isActiveAndEnabled) {
              return;
            }

            if (texture2D != null) {
              if (! ProfilePictures.ContainsKey(pictureUrl)) {
                ProfilePictures[pictureUrl] = texture2D;
              }
              // The result is dropped if the name changed or a Facebook id was set after the
              // download started.
              if (Name != playerName || ! String.IsNullOrEmpty(FacebookId)) { return; }
              profilePicId = Name;
              SetupProfilePicture(texture2D);
            } else {
              SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
              profilePicId = Name;
              if (! ProfilePictures.ContainsKey(pictureUrl)) {
                ProfilePictures[pictureUrl] = null;
              }
            }
          }, delegate() {
            SetupProfilePicture(PersistedLogicManager.Instance.profilePicLoading);
            profilePicId = Name;
            if (! ProfilePictures.ContainsKey(pictureUrl)) {
              ProfilePictures[pictureUrl] = null;
            }
          } ));
        }
      }
    }
  }

  /// <summary>
  /// Adds each character code, then multiplies, wrapping within 64 bits, so the result depends only
  /// on the string.
  /// </summary>
  private ulong CalculateHash(string str) {
    // modified SDBM hash
    ulong hash = 3074457345618258791ul;
    for (int i=0; i<str.Length; i++) {
      hash += str[i];
      hash *= 3074457345618258799ul;
    }   
    return hash;
  }
  
  static private IEnumerator LoadProfilePic(string url, Action<Texture2D> callback, Action error)
  {
    WWW www = new WWW (url);
    yield return www;
    // Neither delegate runs when callback is null; on a failed download, error runs only if it was
    // supplied.
    if (callback != null) {
      if (String.IsNullOrEmpty(www.error)) {
        callback(www.texture);
      } else if (error != null) {
        error();
      }
    }
  }
}
