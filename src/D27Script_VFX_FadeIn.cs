/*
 * Fades a GameObject's own tk2d sprite and text mesh, plus those of its children, from alpha 0 up
 * to their starting colours with HOTween. Awake records each target's original colour and then
 * zeroes its alpha. Start, and OnEnable when ReplayOnActivate is set, launch one color tween per
 * target, and OnDisable kills those tweens. Children that carry their own VFX_FadeIn or VFX_Throb
 * are left out and logged with their hierarchy path.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
// Can be put on any sprite and it will automatically find any children sprites
// and text meshes and fade them in, along with its own sprite or text mesh.
// Requires HOTween.

public class VFX_FadeIn : MonoBehaviour {
	public float StartDelay;
	private Component[] spriteList;
	private List<spriteAni> spriteAnis;
	private Component[] textMeshList;
	private List<textAni> textAnis;
	
	public float FadeDuration = 1f;
	public bool ReplayOnActivate = true;
	public bool FadeInChildren = true;

	/// <summary>
	/// Pairs a sprite with the colour it had in Awake, which is the fade's end value, and with the
	/// tween that is driving it.
	/// </summary>
	private class spriteAni {
		public tk2dBaseSprite mySprite;
		public Color originalColor;
		public Tweener myTween;
	}
	private class textAni {
		public tk2dTextMesh myMesh;
		public Color originalColor;
		public Tweener myTween;
	}
	
	private void Awake () {
		spriteAnis = new List<spriteAni>();
		tk2dBaseSprite _thisSprite = gameObject.GetComponent<tk2dBaseSprite>();
		if (_thisSprite != null) {
			spriteAni _newAni = new spriteAni();
			_newAni.mySprite = _thisSprite;
			_newAni.originalColor = _thisSprite.color;
			spriteAnis.Add(_newAni);
		}
		textAnis = new List<textAni>();
		tk2dTextMesh _thisMesh = gameObject.GetComponent<tk2dTextMesh>();
		if (_thisMesh != null) {
			textAni _newMesh = new textAni();
			_newMesh.myMesh = _thisMesh;
			_newMesh.originalColor = _thisMesh.color;
			textAnis.Add(_newMesh);
		}
		// Gets all the sprite and textmesh components of any children of this transform
		// also sets the visibility to 0
		if (FadeInChildren) {
			spriteList = gameObject.GetComponentsInChildren<tk2dBaseSprite>();
			foreach (tk2dBaseSprite n in spriteList) {
				// GetComponentsInChildren also returns this object's own sprite, and since that
				// object carries this VFX_FadeIn it takes the else branch and is not added a
				// second time. Children with their own fade or throb script are skipped so that
				// two scripts don't drive one colour.
				if (n.transform.GetComponent("VFX_FadeIn") as VFX_FadeIn == null &&
				    n.transform.GetComponent("VFX_Throb") as VFX_Throb == null) {
					spriteAni _newAni = new spriteAni();
					_newAni.mySprite = n;
					_newAni.originalColor = n.color;
					spriteAnis.Add(_newAni);
				} else {
					string _path = GetObjectPath(string.Empty, n.gameObject);
					AlertDupeScript(_path);
				}
			}
			textMeshList = gameObject.GetComponentsInChildren<tk2dTextMesh>();
			foreach (tk2dTextMesh m in textMeshList) {
				if (m.transform.GetComponent("VFX_FadeIn") as VFX_FadeIn == null &&
				    m.transform.GetComponent("VFX_Throb") as VFX_Throb == null) {
					textAni _newMesh = new textAni();
					_newMesh.myMesh = m;
					_newMesh.originalColor = m.color;
					textAnis.Add(_newMesh);
				} else {
					string _path = GetObjectPath(string.Empty, m.gameObject);
					AlertDupeScript(_path);
				}
			}
		}
		// Alpha is zeroed only after every original colour has been stored; in the reverse order
		// the fade target would itself be transparent.
		foreach (spriteAni a in spriteAnis) {
			SetInvisibleSprite(a);
		}
		foreach (textAni a in textAnis) {
			SetInvisibleText(a);
		}
		// Alert if no children or tk2dbasesprite to fade
		if (spriteAnis.Count == 0 && textAnis.Count == 0) {
			AlertNoChildren();
		}
	}

	private void Start () {
		DoFade();
	}

	/// <summary>
	/// Unity calls OnEnable after Awake, so the lists exist here. Re-enabling resets alpha to 0 and
	/// starts fresh tweens toward the stored colours.
	/// </summary>
	private void OnEnable () {
		if (ReplayOnActivate) {
			foreach (spriteAni a in spriteAnis) {
				SetInvisibleSprite(a);
			}
			foreach (textAni a in textAnis) {
				SetInvisibleText(a);
			}
			DoFade();
		}
	}
	
	/// <summary>
	/// Killing the tweens stops them from running on a disabled object, and each colour stays
	/// wherever its tween left it.
	/// </summary>
	private void OnDisable () {
		foreach (spriteAni a in spriteAnis) {
			if (a.myTween != null) a.myTween.Kill();
		}
		foreach (textAni a in textAnis) {
			if (a.myTween != null) a.myTween.Kill();
		}
	}
	
	private void DoFade () {
		foreach (spriteAni a in spriteAnis) {
			FadeInSprite(a);
		}
		foreach (textAni a in textAnis) {
			FadeInText(a);
		}
	}

	/// <summary>
	/// Keeps the current RGB and sets only alpha to 0, so (1, 0.5, 0.2, 1) becomes (1, 0.5, 0.2,
	/// 0).
	/// </summary>
	private void SetInvisibleSprite (spriteAni ani) {
		float _r = ani.mySprite.color.r;
		float _g = ani.mySprite.color.g;
		float _b = ani.mySprite.color.b;
		Color _tempInvisColor = new Color (_r, _g, _b, 0);
		ani.mySprite.color = _tempInvisColor;
	}
	
	private void SetInvisibleText (textAni ani) {
		float _r = ani.myMesh.color.r;
		float _g = ani.myMesh.color.g;
		float _b = ani.myMesh.color.b;
		Color _tempInvisColor = new Color (_r, _g, _b, 0);
		ani.myMesh.color = _tempInvisColor;
	}
	
	/// <summary>
	/// Tweens the sprite's color property from its current value to originalColor over FadeDuration
	/// seconds, starting after StartDelay seconds. The tween is stored so that OnDisable can kill
	/// it.
	/// </summary>
	private void FadeInSprite (spriteAni ani) {
		ani.myTween = HOTween.To (ani.mySprite,
		                           FadeDuration, new TweenParms()
		                           .Prop("color", ani.originalColor)
		                           .Delay (StartDelay));	
	}
	
	private void FadeInText (textAni ani) {
		ani.myTween = HOTween.To (ani.myMesh,
		                           FadeDuration, new TweenParms()
		                           .Prop("color", ani.originalColor)
		                           .Delay (StartDelay));
	}
	
	private void AlertNoChildren () {
		string _path = GetObjectPath(string.Empty, gameObject);
		Debug.LogWarning ("The VFX_FadeIn script has been attached to a component without a tk2dSprite or tk2dTextMesh. --> " + _path);
	}
	
	private void AlertDupeScript (string myPath) {
		Debug.LogWarning("The VFX_FadeIn script has been attached to more than one object in the same hierarchy. This if OK, but it may have undesirable effects. -->" + myPath);
	}
	
	/// <summary>
	/// Builds the path from the root down by recursing upward and putting each name in front of the
	/// string so far. For a hierarchy A &gt; B &gt; C, a call on C returns " /A /B /C".
	/// </summary>
	private string GetObjectPath (string strng, GameObject obj) {
		var name = " /" + obj.transform.name + strng;
		if (obj.transform.parent != null) {
			return GetObjectPath(name, obj.transform.parent.gameObject);
		} else {
			return name;
		}
	}
}
