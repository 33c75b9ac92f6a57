// Stand-in for 2D Toolkit (tk2d): a text mesh keeps its text, colours, scale and font (no drawing;
// Commit has nothing to build; the estimated bounds count a character as half a line high).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dTextMesh : MonoBehaviour, IScreenText
{
	public string text { get; set; } = "";

	public Color color { get; set; } = Color.white;

	public Color color2 { get; set; } = Color.white;

	public bool useGradient { get; set; }

	public Vector3 scale { get; set; } = Vector3.one;

	public tk2dFontData font { get; set; }

	public TextAnchor anchor { get; set; }

	public int maxChars { get; set; } = 16;

	public float LineSpacing { get; set; }

	public string ScreenText
	{
		get { return text; }
	}

	public void Commit()
	{
	}

	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		string[] lines = (str ?? "").Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Mathf.Max(longest, line.Length);
		}
		Vector3 size = new Vector3(longest * 0.5f * scale.x, (lines.Length + (lines.Length - 1) * LineSpacing) * scale.y, 0);
		return new Bounds(Vector3.zero, size);
	}
}

public class tk2dFontData : MonoBehaviour
{
}

public class tk2dFont : MonoBehaviour
{
	public tk2dFontData data;
}
