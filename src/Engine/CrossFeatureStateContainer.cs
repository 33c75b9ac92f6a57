using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>State one feature of a machine leaves for another (e.g. wheel bonus -> free spins), until the game returns to the primary machine.</summary>
	public class CrossFeatureStateContainer
	{
		private readonly Dictionary<Type, object> states = new Dictionary<Type, object>();

		public T GetState<T>() where T : class
		{
			object state;
			return states.TryGetValue(typeof(T), out state) ? (T)state : null;
		}

		public T GetOrCreateState<T>() where T : class, new()
		{
			T state = GetState<T>();
			if (state == null)
			{
				state = new T();
				states[typeof(T)] = state;
			}
			return state;
		}

		public void Reset()
		{
			states.Clear();
		}
	}
}
