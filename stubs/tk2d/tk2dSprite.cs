// Stand-in for 2D Toolkit (tk2d): the sprite kinds; sliced and clipped sprites keep their dimensions
// and clip rectangle.
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions { get; set; } = new Vector2(50, 50);
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect { get; set; } = new Rect(0, 0, 1, 1);
}
