namespace Engine
{
	/// <summary>A cell of the reel grid: x is the reel, y the visible row.</summary>
	public class Point2
	{
		public int x;
		public int y;

		public Point2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
