namespace Engine
{
	public class LevelWithPercentage
	{
		public Level Level { get; set; }
		/// <summary>Progress from this level's RequiredExp to the next level's, 0..1.</summary>
		public float Percent { get; set; }
	}
}
