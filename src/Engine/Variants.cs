using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Alternative values of one config entry; variant 0 is the default. An experiment picks one with SetVariant;
	/// a variant the data does not have falls back to the default.
	/// </summary>
	public class Variants<T>
	{
		private readonly List<T> items;

		public Variants(List<T> items, string experiment = null)
		{
			this.items = items;
			Experiment = experiment;
			Current = items.Count > 0 ? items[0] : default(T);
		}

		/// <summary>Name of the experiment that selects the variant (GameConfig.SetExperimentValues), or null.</summary>
		public string Experiment { get; private set; }
		public int Variant { get; private set; }
		public T Current { get; private set; }

		public void SetVariant(int variant)
		{
			Variant = variant >= 0 && variant < items.Count ? variant : 0;
			Current = items.Count > 0 ? items[Variant] : default(T);
		}
	}
}
