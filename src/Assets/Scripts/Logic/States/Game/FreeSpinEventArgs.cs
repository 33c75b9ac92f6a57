using System;

// Raised by a legacy slot view when a spin starts free spins; TradeSource names a trade that gave them.
public class FreeSpinEventArgs : EventArgs
{
	public string TradeSource { get; set; }
}
