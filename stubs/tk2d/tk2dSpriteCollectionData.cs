// Stand-in for 2D Toolkit (tk2d): a sprite collection is the list of its sprite names (no atlas);
// CreateFromTexture makes one from the names and regions it is given.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	public int Count
	{
		get { return spriteDefinitions.Length; }
	}

	public int GetSpriteIdByName(string name)
	{
		return GetSpriteIdByName(name, 0);
	}

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		for (int i = 0; i < spriteDefinitions.Length; i++)
		{
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
			{
				return i;
			}
		}
		return defaultValue;
	}

	internal tk2dSpriteDefinition GetDefinition(int id)
	{
		return id >= 0 && id < spriteDefinitions.Length ? spriteDefinitions[id] : null;
	}

	/// <summary>
	/// The texture argument is ignored here, and only names and bounds are kept, while tk2d builds
	/// the collection's material from the texture.
	/// </summary>
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		tk2dSpriteCollectionData data = new GameObject("SpriteCollection").AddComponent<tk2dSpriteCollectionData>();
		data.spriteDefinitions = new tk2dSpriteDefinition[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			Vector2 extent = new Vector2(regions[i].width, regions[i].height) / size.pixelsPerMeter;
			Vector2 offset = (new Vector2(regions[i].width, regions[i].height) / 2 - anchors[i]) / size.pixelsPerMeter;
			data.spriteDefinitions[i] = new tk2dSpriteDefinition
			{
				name = names[i],
				untrimmedBounds = new Bounds(new Vector3(offset.x, offset.y, 0), new Vector3(extent.x, extent.y, 0)),
			};
		}
		return data;
	}
}

[System.Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	public Bounds untrimmedBounds;

	public Bounds GetUntrimmedBounds()
	{
		return untrimmedBounds;
	}
}

public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter = 100;

	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		return new tk2dSpriteCollectionSize { pixelsPerMeter = pixelsPerMeter };
	}
}
