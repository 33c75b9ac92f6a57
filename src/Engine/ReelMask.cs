using System.Collections.Generic;

namespace Engine
{
	/// <summary>One flag per visible row of a reel.</summary>
	public class ReelMask : List<bool>
	{
	}
}
