/*
 * Holds a tournament player's name and ids; DeepCopy builds a new one with the same values.
 */
namespace Engine
{
	public class TournamentPlayer
	{
		public string Name { get; set; }
		public string FacebookId { get; set; }
		public string GameId { get; set; }

		public TournamentPlayer DeepCopy()
		{
			return new TournamentPlayer { Name = Name, FacebookId = FacebookId, GameId = GameId };
		}
	}
}
