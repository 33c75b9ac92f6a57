namespace Engine
{
	/// <summary>A row of the help dialog's paytable: a text or a symbol with its pays.</summary>
	public class PaytableEntry
	{
		/// <summary>"Text" or "Symbol".</summary>
		public string Type { get; set; }
		public string Text { get; set; }
		/// <summary>Sprite name, optionally "name:clip:outOf".</summary>
		public string Image { get; set; }
		public Symbol Symbol { get; set; }
		public string Experiment { get; set; }
		public int Variant { get; set; }

		internal string SymbolName { get; set; }
	}
}
