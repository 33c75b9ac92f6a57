namespace Engine
{
	/// <summary>A feature that happened during a spin and that the machine view shows.</summary>
	public abstract class DisplayMechanic
	{
	}
}
