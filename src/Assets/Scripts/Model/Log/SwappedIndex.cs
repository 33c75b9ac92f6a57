using Engine;

/// <summary>
/// An object that represents a swapped index
/// </summary>
public class SwappedIndex
{
    /// <summary>
    /// The source index for the swap, this would be the card that is swapped out
    /// </summary>
    public int Source;

    /// <summary>
    /// The destination index for the swap, this would be the card that is swapped in for the source
    /// </summary>
    public int Target;

    /// <summary>
    /// A symbol to use instead of what's on the server
    /// </summary>
    public Symbol SymbolOverride;

    /// <summary>
    /// A sub part to use instead of what's on the server
    /// </summary>
    public int SubPartOverride;

    /// <summary>
    /// A totalparts to use instead of what's on the server
    /// </summary>
    public int TotalPartsOverride;

    /// <summary>
    /// A dimensionparts to use instead of what's on the server
    /// </summary>
    public int DimensionPartsOverride;
}
