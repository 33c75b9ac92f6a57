namespace Engine
{
	/// <summary>A scatter where each symbol in view pays on its own (Multiplier is the symbol count).</summary>
	public class WinningIndependantScatter : WinningScatter
	{
	}
}
