// Stand-in for 2D Toolkit (tk2d): a sprite keeps its collection, sprite id and sprite name (no drawing;
// like tk2d it brings a MeshRenderer and a MeshFilter holding its quad, which the game reads and retextures).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dBaseSprite : MonoBehaviour, IScreenText
{
	[SerializeField]
	tk2dSpriteCollectionData collection;

	int m_SpriteId = -1;
	string m_SpriteName = "";

	public Color color { get; set; } = Color.white;

	public Vector3 scale { get; set; } = Vector3.one;

	public int SortingOrder { get; set; }

	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
		set { collection = value; }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			tk2dSpriteDefinition definition = collection != null ? collection.GetDefinition(m_SpriteId) : null;
			return definition ?? new tk2dSpriteDefinition { name = m_SpriteName };
		}
	}

	public string ScreenText
	{
		get { return m_SpriteName; }
	}

	void Awake()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter.sharedMesh == null)
		{
			filter.sharedMesh = new Mesh { uv = new Vector2[4] };
		}
	}

	public void SetSprite(int newSpriteId)
	{
		m_SpriteId = newSpriteId;
		tk2dSpriteDefinition definition = collection != null ? collection.GetDefinition(newSpriteId) : null;
		m_SpriteName = definition != null ? definition.name : "";
	}

	public void SetSprite(string spriteName)
	{
		m_SpriteId = collection != null ? collection.GetSpriteIdByName(spriteName, -1) : -1;
		m_SpriteName = spriteName;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		SetSprite(newSpriteId);
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		collection = newCollection;
		SetSprite(spriteName);
	}

	public Bounds GetBounds()
	{
		Bounds bounds = CurrentSprite.GetUntrimmedBounds();
		return new Bounds(Vector3.Scale(bounds.center, scale), Vector3.Scale(bounds.size, scale));
	}
}
