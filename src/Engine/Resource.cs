/*
 * A named amount of a resource; spin costs carry negative counts.
 */
namespace Engine
{
	public class Resource
	{
		public string Name { get; set; }
		public double Count { get; set; }
	}
}
