/*
 * Shows one reel cell's WeightedSymbol through a tk2d sprite. Assigning WeightedSymbol records the
 * name and calls UpdateSpriteImage, which takes the clip rectangle and local offset from an
 * attached SuperSymbolComponent or, without one, from the symbol's piece count. It then sets the
 * sprite named by the art asset plus the current suffix. SetUpgradedSymbol instead leaves sprite
 * choice to UserManager and does not touch clipping or offset. Previous and Next link neighbouring
 * cells, so SetSymbolActive can toggle the run of adjacent cells that share this symbol name.
 * Components are read during UpdateSpriteImage, so they must be added before the symbol is
 * assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class SimpleSymbol : MonoBehaviour 
{
	public tk2dBaseSprite Sprite;
    [ReadOnlyInEditor]
    public int VisibleIndex;
    [ReadOnlyInEditor]
    public string SymbolName;
    [ReadOnlyInEditor]
    public float ShiftingY;

    /// <summary>
    /// Appended to the art asset name when the sprite is chosen. An unchanged suffix makes
    /// SetSpriteSuffix return without re-setting the sprite.
    /// </summary>
    private string SpriteSuffix = string.Empty;
    protected List<SimpleSymbolComponent> SymbolComponents = new List<SimpleSymbolComponent>();
    public float SymbolWidth { get; set; }
    public float SymbolHeight { get; set; }
    public tk2dSpriteCollectionData ArtSet { get; set; }
    private WeightedSymbol CurrentSymbol { get; set; }
    public SimpleSymbol Previous { get; set; }
    public SimpleSymbol Next { get; set; }

	void Start()
	{
		if (Sprite == null)
		{
			Debug.LogError("Sprite not set in SimpleSymbol Prefab");
			return;
		}
	}

    public Symbol Symbol
    {
        get { return CurrentSymbol.Symbol; }
    }

    public WeightedSymbol WeightedSymbol
    {
        set
        {
            CurrentSymbol = value;
            if (CurrentSymbol != null && CurrentSymbol.Symbol != null)
            {
                SymbolName = CurrentSymbol.Symbol.Name;
                UpdateSpriteImage();
            }
        }
        
        get
        {
            return CurrentSymbol;
        }
    }
	
	public void SetSpriteSuffix(string suffix)
	{
		// Before any symbol is assigned the suffix is not stored at all, so a suffix set this
		// early is lost.
		if (CurrentSymbol == null)
			return;
		
		if (Sprite == null)
			return;
		
		if (suffix == SpriteSuffix)
			return;
	
		SpriteSuffix = suffix;

        UpdateSpriteImage();
	}
	
	public void SetTint(Color color)
	{
		if (Sprite == null)
		{
			return;
		}
		
		Sprite.color = color;
	}

    public void AddSymbolComponent(SimpleSymbolComponent component)
    {
        SymbolComponents.Add(component);
    }

    public void RemoveSymbolComponentsOfType<T>()
    {
        // Matches the exact type, so components of subclasses of T are kept.
        SymbolComponents.RemoveAll(component => component.GetType() == typeof(T));
    }

    private void UpdateSpriteImage()
    {
        if (ArtSet == null && Sprite != null)
        {
            ArtSet = Sprite.Collection; //rely on art from SimpleSymbol prefab if not set
        }

        if (Sprite == null)
        {
            Debug.LogError("Null sprite in SimpleSymbol!");
            return;
        }

        // Only clipped sprites get a clip rectangle and offset; other sprite types just change
        // image.
        tk2dClippedSprite clippable = Sprite as tk2dClippedSprite;
        if (clippable != null)
        {
            Vector3 newPosition = clippable.transform.localPosition;

            // In default state CurrentSymbol.TotalPieces == 1 and
            // CurrentSymbol.SubPiecePosition == 0, also SuperSymbol
            // components reduces those properties
            SuperSymbolComponent sc = this.SymbolComponents.Find(comp => comp is SuperSymbolComponent) as SuperSymbolComponent;
            if (sc != null)
            {
                int size = sc.Size;
                int x = sc.XOffset;
                int y = sc.YOffset;

                float newX = 0f;
                float newY = 0f;
                // For an even size, each cell shifts half a cell toward the block centre. For
                // example, size 2 with x=0 and y=0 gives xDir +1 and yDir -1, so the offset is
                // (+W/2, -H/2).
                if(size % 2 == 0)
                {
                    int xDir = (x < (size / 2)) ? +1 : -1;
                    int yDir = (y < (size / 2)) ? -1 : +1;
                    newX = xDir * this.SymbolWidth / 2.0f;
                    newY = yDir * this.SymbolHeight / 2.0f;
                }
                else
                {
                    // For an odd size, size/2 is the centre cell. For example, size 3 with x=0 and
                    // y=2 gives ((0-1)*-W, (2-1)*H) = (+W, +H).
                    newX = (x - size / 2) * -this.SymbolWidth;
                    newY = (y - size / 2) * this.SymbolHeight;
                }
                newPosition = new Vector3(newX, newY, 0f);

                float w = 1.0f / size;
                float h = w;
                float sx = w * x;
                // Texture y grows upward, so row 0 takes the top slice. For example, size 3 with
                // x=1 and y=0 gives Rect(1/3, 2/3, 1/3, 1/3).
                float sy = 1.0f - h * (y + 1);
                clippable.ClipRect = new Rect(sx, sy, w, 1.0f * h);
            }
            else if (CurrentSymbol.TotalPieces > 1)
            {
                // The height argument is multiplied back by TotalPieces, so the region reduces to
                // y=(total-sub)/total and height 1/total. For example, 3 pieces with sub 1 give
                // y=2/3 and height 1/3.
                clippable.ClipRect = CalculateClippingRegion(CurrentSymbol.SubPiecePosition, CurrentSymbol.TotalPieces, SymbolHeight * CurrentSymbol.TotalPieces);
                int halfway = (CurrentSymbol.TotalPieces / 2);
                newPosition.x = 0;
                // For example, 3 pieces with sub 1 give halfway 1, so y = (3-1-1) * -H = -H.
                newPosition.y = (CurrentSymbol.TotalPieces - CurrentSymbol.SubPiecePosition - halfway) * (SymbolHeight * -1);
            }
            else
            {
                clippable.ClipRect = new Rect(0, 0, 1, 1);
                newPosition.x = 0;
                newPosition.y = 0;
            }

            clippable.transform.localPosition = newPosition;
        }
    	
		Sprite.SetSprite(ArtSet, CurrentSymbol.Symbol.ArtAsset + SpriteSuffix);
    }
	
	private Rect CalculateClippingRegion(int subPart, int totalParts, float symbolHeight)
	{
        float subPieceHeight = symbolHeight / totalParts;
        float subYPosition = ((totalParts - subPart) * subPieceHeight) / symbolHeight;
        float subHeight = 1f / totalParts;

        return new Rect(0f, subYPosition, 1f, subHeight);
	}

    public void SetUpgradedSymbol(WeightedSymbol symbol, SlotConfig config)
    {
		if (ArtSet == null && Sprite != null)
		{
			ArtSet = Sprite.Collection; //rely on art from SimpleSymbol prefab if not set
		}

		if (Sprite == null)
		{
			Debug.LogError("Null sprite in SimpleSymbol!");
			return;
		}
		
		// Unlike the WeightedSymbol setter, this does not run UpdateSpriteImage, so the clip rect
		// and position stay as they were.
		CurrentSymbol = symbol;
		
		if (CurrentSymbol != null && CurrentSymbol.Symbol != null)
		{
			SymbolName = CurrentSymbol.Symbol.Name;
			UserManager.Instance.SetUpgradedSymbolAsset(Symbol, Sprite, ArtSet, config.Name);
		}
	}

    public float CalculateSymbolOffset(int totalParts, int subPart)
    {
        if (totalParts > 1)
        {
            // Mathf.RoundToInt rounds .5 to even, so 3 parts give halfway 2 but 5 parts also give
            // 2. With 3 parts, subPart 0 yields -2H.
            int halfway = Mathf.RoundToInt(totalParts / 2.0f);
            return -SymbolHeight * (halfway - subPart);
        }

        return 0;
    }

    public void SetSymbolActive(bool active)
    {
        gameObject.SetActive(active);
        if (WeightedSymbol.TotalPieces > 1)
        {
            //enable all the subsymbols in the group
            SimpleSymbol next = Next;
            // Walks outward only until the first neighbour whose name differs from this one.
            while(next.SymbolName == this.SymbolName)
            {
                next.gameObject.SetActive(active);
                next = next.Next;
            }
            SimpleSymbol previous = Previous;
            while(previous.SymbolName == this.SymbolName)
            {
                previous.gameObject.SetActive(active);
                previous = previous.Previous;
            }
        }
    }
}

/// <summary>
/// Empty base type for the per-symbol data kept in SymbolComponents.
/// </summary>
public class SimpleSymbolComponent
{
}

public class SuperSymbolComponent : SimpleSymbolComponent
{
    /// <summary>
    /// Copies the block size and position from the buff. The offsets are this cell's column and row
    /// inside the block, which UpdateSpriteImage reads together with Size.
    /// </summary>
    public SuperSymbolComponent(SuperSymbolVisualBuff buff, int xOffset, int yOffset)
    {
        Size = buff.Size;
        X = buff.X;
        Y = buff.Y;
        XOffset = xOffset;
        YOffset = yOffset;
    }
    
    public int Size { get; protected set; }
    public int X { get; protected set; }
    public int Y { get; protected set; }
    public int XOffset { get; protected set; }
    public int YOffset { get; protected set; }
}
