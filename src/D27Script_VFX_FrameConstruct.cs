/*
 * Animates a frame in two phases with HOTween. First the top and bottom lines grow outward from
 * their centres while the two cursors slide apart. Then the lines move apart vertically, the
 * vertical lines are shown and stretched, and the cursors fade out. The second phase starts from
 * the right cursor tween's OnComplete, and because all first-phase tweens share the same duration
 * and delay, they finish together.
 */
using UnityEngine;
using Holoville.HOTween;

// This class will draw a frame horizontally, then center and expand it vertically
public class VFX_FrameConstruct : MonoBehaviour
{
	public GameObject LeftCursor;
	public GameObject RightCursor;
	public GameObject FrameLineTop;
	public GameObject FrameLineBottom;
	public GameObject FrameLineVerticals;
	private float frameWidth = 10;
	private float frameHeight = 14;
	
	private void Start ()
	{
		// A clip rect with x 0.5 and width 0 hides the line, leaving only a zero-width slice at
		// its horizontal middle.
		FrameLineTop.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0.5f, 0, 0, 1);
		FrameLineBottom.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0.5f, 0, 0, 1);
		FrameLineVerticals.SetActive(false);
		DrawHorizontalFrame();
	}

	private void DrawHorizontalFrame () {
		float _delay = 0f;
		float _duration = 0.5f;
		float _buffer = 1.2f;
		// This is a relative tween: adding (-0.5, 0, 1, 0) to (0.5, 0, 0, 1) ends at (0, 0, 1, 1),
		// which reveals the full line outward from its centre.
		HOTween.To (FrameLineTop.GetComponent<tk2dClippedSprite>(),	_duration,
		            new TweenParms()
		            .Prop("ClipRect", new Rect(-0.5f, 0, 1, 0), true)
		            .Delay(_delay)
		            .Ease(EaseType.EaseOutQuad)
		            );
		HOTween.To (FrameLineBottom.GetComponent<tk2dClippedSprite>(), _duration,
		            new TweenParms()
		            .Prop("ClipRect", new Rect(-0.5f, 0, 1, 0), true)
		            .Delay(_delay)
		            .Ease(EaseType.EaseOutQuad)
		            );
		// This is a relative move: with frameWidth 10 and _buffer 1.2, each cursor travels 3.8
		// units, the left one to the left and the right one to the right.
		HOTween.To (LeftCursor.GetComponent<tk2dSprite>().transform, _duration,
		            new TweenParms()
		            .Prop("localPosition", new Vector3((frameWidth / 2 - _buffer)*-1, 0, 0), true)
		            .Delay(_delay)
		            .Ease(EaseType.EaseOutQuad)
		            );
		HOTween.To (RightCursor.GetComponent<tk2dSprite>().transform, _duration,
		            new TweenParms()
		            .Prop("localPosition", new Vector3(frameWidth / 2 - _buffer, 0, 0), true)
		            .Delay(_delay)
		            .Ease(EaseType.EaseOutQuad)
		            .OnComplete (()=> {
			DrawVerticalFrame ();
		})
		            );
	}

	private void DrawVerticalFrame () {
		float _duration = 0.5f;
		float _fadeDuration = 0.1f;
		float _endValue = 399;
		FrameLineVerticals.SetActive(true);
		// The top and bottom lines move up and down by frameHeight / 2 = 7 units each, relative to
		// where they are.
		HOTween.To (FrameLineTop.GetComponent<tk2dClippedSprite>().transform, _duration,
		            new TweenParms()
		            .Prop("localPosition", new Vector3(0, frameHeight / 2, 0), true)
		            .Ease(EaseType.EaseOutQuad)
		            );
		HOTween.To (FrameLineBottom.GetComponent<tk2dClippedSprite>().transform, _duration,
		            new TweenParms()
		            .Prop("localPosition", new Vector3(0, -frameHeight / 2, 0), true)
		            .Ease(EaseType.EaseOutQuad)
		            );
		// Only the height of the sliced sprite grows, by _endValue, while its width stays
		// unchanged.
		HOTween.To (FrameLineVerticals.GetComponent<tk2dSlicedSprite>(), _duration,
		            new TweenParms()
		            .Prop("dimensions", new Vector2(0, _endValue), true)
		            .Ease(EaseType.EaseOutQuad)
		            );
		// One target colour, the left cursor's colour with alpha 0, is used for both cursors.
		Color _col = LeftCursor.GetComponent<tk2dSprite>().color;
		_col.a = 0;
		HOTween.To (LeftCursor.GetComponent<tk2dSprite>(), _fadeDuration,
		            new TweenParms()
		            .Prop("color", _col)
		            );
		HOTween.To (RightCursor.GetComponent<tk2dSprite>(), _fadeDuration,
		            new TweenParms()
		            .Prop("color", _col)
		            );
	}
}
