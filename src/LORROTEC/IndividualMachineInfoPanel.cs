/*
 * Fills a set of labelled text meshes with payout amounts from a slot configuration. Each entry's
 * Key is looked up in config.Payouts, and the first payout with that key has its formatted Amount
 * written to the entry's text mesh. Entries with no matching payout keep their existing text.
 */
using UnityEngine;

using Engine;

public class IndividualMachineInfoPanel : MonoBehaviour 
{
	
	[System.Serializable]
	public class PayoutEntry {
		public string Key;
		public tk2dTextMesh TextMeshes;
	}
	
	public PayoutEntry[] PayoutTextMeshes; 
	
	void Start() {
		
	}
	
	public void Init(SlotConfig config) {
		if (PayoutTextMeshes != null) {
			int count = 0;
			foreach (PayoutEntry textMesh in PayoutTextMeshes) {
				PayoutEntry entry = textMesh;
				if (entry != null) {
					Payout payout = config.Payouts.Find(delegate(Payout t) { return t.Key == entry.Key; });
					if (payout != null) {
						entry.TextMeshes.text = Util.CreditFormat(payout.Amount , false, false, Util.DecimalFormat.OptionalDecimals);
					}
				}
				count++;
			}
		}
	}
}
