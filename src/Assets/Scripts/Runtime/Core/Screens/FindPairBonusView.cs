using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Turn tiles until two show the same picture: that pair's prize is won; the unturned tiles are shown after.
/// </summary>
public class FindPairBonusView : PickRandomBonusView
{
	public void InitWinnings(Queue<GraphicAndResource> fill, Queue<GraphicAndResource> miniPayout)
	{
		InitWinnings(new Queue<Resource>(fill), new Queue<Resource>(miniPayout));
	}

	protected override void Reveal(tk2dUIItem item, Resource prize, bool won)
	{
		base.Reveal(item, prize, won);
		GraphicAndResource tile = prize as GraphicAndResource;
		tk2dSprite picture = item.GetComponentInChildren<tk2dSprite>();
		if (tile != null && picture != null && !string.IsNullOrEmpty(tile.Graphic))
		{
			picture.SetSprite(tile.Graphic);
		}
	}

	/// <summary>
	/// Only the completed pair pays: the last tile turned.
	/// </summary>
	protected override double TotalOf(List<Resource> won)
	{
		return won.Count > 0 ? won.Last().Count : 0;
	}
}
