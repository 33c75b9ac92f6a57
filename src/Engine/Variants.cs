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

		public Variants(List<T> items)
		{
			this.items = items;
			Current = items.Count > 0 ? items[0] : default(T);
		}

		public T Current { get; private set; }

		public void SetVariant(int variant)
		{
			Current = items.Count > 0 ? items[variant >= 0 && variant < items.Count ? variant : 0] : default(T);
		}
	}
}
