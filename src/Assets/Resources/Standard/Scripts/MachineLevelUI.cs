/// <summary>
/// The experience bar of a machine shown instead of the player's in machines with their own levels;
/// Rarity is the machine's card rarity.
/// </summary>
public class MachineLevelUI : LevelUI
{
	public int Rarity { get; set; }
}
