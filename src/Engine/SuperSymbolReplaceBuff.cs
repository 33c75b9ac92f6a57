namespace Engine
{
	/// <summary>A cell covered by a super symbol on the last spin (counts as the symbol the super symbol pays as).</summary>
	public class SuperSymbolReplaceBuff : StickySymbolBuff
	{
	}
}
