using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>The player's active buffs: locked reels, sticky symbols, super symbols, free-spin multipliers.</summary>
	public class BuffManager
	{
		/// <summary>The multipliers a "SelectMultiplier" free-spin round offers.</summary>
		private static readonly int[] FreeSpinMultiplierChoices = { 2, 3, 5 };

		public List<Buff> ActiveBuffs { get; set; }

		public BuffManager()
		{
			ActiveBuffs = new List<Buff>();
		}

		public LockedReelBuff[] GetLockedReels(string machineName, string machineType = null)
		{
			return ActiveBuffs.OfType<LockedReelBuff>()
				.Where(b => b.MachineName == machineName && (machineType == null || b.MachineType == machineType))
				.ToArray();
		}

		/// <summary>Ends the buffs of a machine's feature; buffs tied to no feature end with any of them.</summary>
		public void ClearBuffs(string machineName, string betResource)
		{
			ActiveBuffs.RemoveAll(b => b.MachineName == machineName && (b.BetResource == betResource || b.BetResource == null));
		}

		/// <summary>Picks the multiplier of the coming free spins; the other choices are shown as missed.</summary>
		public void BuildBuffForMultiplierFreespins(string machineName, out string picked, out List<string> unpicked)
		{
			ActiveBuffs.RemoveAll(b => b is FreeSpinMultiplierBuff && b.MachineName == machineName);

			int index = SlotRandom.Next(FreeSpinMultiplierChoices.Length);
			var buff = new FreeSpinMultiplierBuff { MachineName = machineName, Multiplier = FreeSpinMultiplierChoices[index] };
			ActiveBuffs.Add(buff);

			picked = "x" + buff.Multiplier;
			unpicked = new List<string>();
			for (int i = 0; i < FreeSpinMultiplierChoices.Length; i++)
			{
				if (i != index)
				{
					unpicked.Add("x" + FreeSpinMultiplierChoices[i]);
				}
			}
		}

		internal double GetFreeSpinMultiplier(string machineName)
		{
			double multiplier = 1;
			foreach (FreeSpinMultiplierBuff buff in ActiveBuffs.OfType<FreeSpinMultiplierBuff>())
			{
				if (buff.MachineName == machineName)
				{
					multiplier *= buff.Multiplier;
				}
			}
			return multiplier;
		}
	}

	/// <summary>Multiplies the wins of a machine's free spins until the buffs are cleared.</summary>
	public class FreeSpinMultiplierBuff : Buff
	{
		public double Multiplier { get; set; }
	}
}
