namespace Engine
{
	/// <summary>A cell of a super stack that stays for the rest of the feature.</summary>
	public class SuperStackSymbolBuff : StickySymbolBuff
	{
	}
}
