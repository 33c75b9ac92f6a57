/*
 * Four economy states, with Off first, so a default-valued field reads Off.
 */
namespace Engine
{
	public enum DDEconStatus
	{
		Off,
		Original,
		ProgAndTournaments,
		Overhaul
	}
}
