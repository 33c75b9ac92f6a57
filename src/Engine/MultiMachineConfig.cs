using System.Collections.Generic;

namespace Engine
{
	/// <summary>The multi-slot mode's config "&lt;Name&gt;Config": the machines ("&lt;machine&gt;_config_new") played side by side.</summary>
	public class MultiMachineConfig
	{
		public string Name { get; set; }
		public List<string> Machines { get; set; }

		public string[] GetMachineNames()
		{
			return Machines == null ? new string[0] : Machines.ToArray();
		}
	}
}
