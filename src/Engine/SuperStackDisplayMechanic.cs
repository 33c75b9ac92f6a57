namespace Engine
{
	/// <summary>The symbol the "SuperStack" stops of the reels showed on this spin.</summary>
	public class SuperStackDisplayMechanic : DisplayMechanic
	{
		public Symbol Symbol { get; set; }
	}
}
