namespace Engine
{
	public class LobbyCarouselItem
	{
		public string CarouselPrefab { get; set; }
		public string CarouselImage { get; set; }
		public CarouselType CarouselType { get; set; }
		/// <summary>Shown only when this experiment has Variant (-1: any variant but 0).</summary>
		public string Experiment { get; set; }
		public int Variant { get; set; }
		public string ItemName { get; set; }
		public string FriendlyName { get; set; }
	}
}
