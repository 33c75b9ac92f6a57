/// <summary>
/// One slice of a SpinningWheel: its width in slice units, the amount it shows (or a text instead, e.g. a
/// jackpot) and the colour of that text ("r:g:b:a", 0-255).
/// </summary>
public class SpinningWheelSlice
{
	public double SliceSize = 1;
	public double Value;
	public string Text;
	public string TextColor = "255:255:255:255";

	public string GetText()
	{
		return string.IsNullOrEmpty(Text) ? Util.CreditFormat(Value, true, false) : Text;
	}
}
