using Engine;
using UnityEngine;

/// <summary>
/// One symbol cell of a legacy reel (pooled by SymbolViewPool).
/// </summary>
public class SymbolView : MonoBehaviour
{
	public tk2dSprite Sprite;
	public tk2dSprite Background;
	public tk2dTextMesh ValueText;

	private Symbol m_symbol;
	private Symbol m_swappedSymbol;
	private int m_totalPieces;
	private int m_piecePosition;
	private int m_pieceColumn;
	private int m_swappedTotalPieces;
	private int m_swappedPiecePosition;
	private int m_swappedPieceColumn;
	private string m_symbolBGName;
	private float m_shaderAmount = 1f;
	private GameObject m_winEffect;

	public int CurrentReelIndex { get; set; } = -1;

	/// <summary>
	/// The row a sticky symbol holds on its reel, -1 when the symbol is not sticky.
	/// </summary>
	public int CurrentStickyPos { get; set; } = -1;

	public bool Blurred { get; private set; }

	public Symbol Symbol
	{
		get { return m_symbol; }
		set
		{
			m_symbol = value;
			Refresh();
		}
	}

	/// <summary>
	/// A symbol shown in place of the reel's own symbol (sticky or swapped symbols).
	/// </summary>
	public Symbol SwappedSymbol
	{
		get { return m_swappedSymbol; }
		set
		{
			m_swappedSymbol = value;
			Refresh();
		}
	}

	public string SymbolBGName
	{
		get { return m_symbolBGName; }
		set
		{
			m_symbolBGName = value;
			if (Background != null)
			{
				Background.gameObject.SetActive(!string.IsNullOrEmpty(value));
				if (!string.IsNullOrEmpty(value))
				{
					Background.SetSprite(value);
				}
			}
		}
	}

	/// <summary>
	/// Brightness of the symbol: 1 lit, lower values dim it.
	/// </summary>
	public float ShaderAmount
	{
		get { return m_shaderAmount; }
		set
		{
			m_shaderAmount = value;
			if (Sprite != null)
			{
				Sprite.color = new Color(value, value, value, 1f);
			}
		}
	}

	public Symbol ShownSymbol
	{
		get { return m_swappedSymbol ?? m_symbol; }
	}

	/// <summary>
	/// A symbol taller or wider than one cell is cut into pieces: this cell shows piece <paramref name="piecePosition"/>
	/// of column <paramref name="pieceColumn"/> out of <paramref name="totalPieces"/> per column.
	/// </summary>
	public void SetParts(int totalPieces, int piecePosition, int pieceColumn)
	{
		m_totalPieces = totalPieces;
		m_piecePosition = piecePosition;
		m_pieceColumn = pieceColumn;
		Refresh();
	}

	public void SetSwappedParts(int totalPieces, int piecePosition, int pieceColumn)
	{
		m_swappedTotalPieces = totalPieces;
		m_swappedPiecePosition = piecePosition;
		m_swappedPieceColumn = pieceColumn;
		Refresh();
	}

	public void SetBlurred(bool blurred)
	{
		Blurred = blurred;
		Refresh();
	}

	public void ShowWin(GameObject winEffectPrefab)
	{
		ShaderAmount = 1f;
		StopAnimation();
		if (winEffectPrefab != null)
		{
			m_winEffect = Util.InstantiateOnParent(winEffectPrefab, transform);
		}
	}

	public void StopAnimation()
	{
		if (m_winEffect != null)
		{
			Destroy(m_winEffect);
			m_winEffect = null;
		}
	}

	private void OnEnable()
	{
		SymbolViewPool.Instance.ExpValueChanged += RefreshValue;
		RefreshValue();
	}

	private void OnDisable()
	{
		SymbolViewPool.Instance.ExpValueChanged -= RefreshValue;
		StopAnimation();
	}

	private void Refresh()
	{
		Symbol shown = ShownSymbol;
		if (Sprite != null)
		{
			Sprite.gameObject.SetActive(shown != null);
			if (shown != null)
			{
				string name = m_swappedSymbol != null
					? PieceName(shown.ArtAsset, m_swappedTotalPieces, m_swappedPiecePosition, m_swappedPieceColumn)
					: PieceName(shown.ArtAsset, m_totalPieces, m_piecePosition, m_pieceColumn);
				if (Blurred && Sprite.Collection != null && Sprite.Collection.GetSpriteIdByName(name + "_spin", -1) != -1)
				{
					name += "_spin";
				}
				Sprite.SetSprite(name);
			}
		}
		RefreshValue();
	}

	private static string PieceName(string artAsset, int totalPieces, int piecePosition, int pieceColumn)
	{
		if (totalPieces <= 1)
		{
			return artAsset;
		}
		return artAsset + "_" + (pieceColumn * totalPieces + piecePosition);
	}

	/// <summary>
	/// Experience symbols show what they are worth at the current bet.
	/// </summary>
	private void RefreshValue()
	{
		if (ValueText == null)
		{
			return;
		}
		Symbol shown = ShownSymbol;
		bool isExp = shown != null && shown.Name == "Exp";
		ValueText.gameObject.SetActive(isExp);
		if (isExp)
		{
			ValueText.text = Util.CreditFormat(SymbolViewPool.Instance.ExpValue, true);
			ValueText.Commit();
		}
	}
}
