/*
 * Declares a class that carries no data or behaviour of its own.
 */
namespace Engine
{
	public class MachineLevelUp
	{
	}
}
