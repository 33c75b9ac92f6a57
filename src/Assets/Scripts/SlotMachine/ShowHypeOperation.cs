/*
 * Builds a hype effect for the last spin result when constructed; if one exists it runs that
 * coroutine step by step, otherwise it completes at once.
 */
using System.Collections;

public class ShowHypeOperation : MachineViewOperation
{
	public bool Show { get; private set; }

	private SimpleHypeEffect Hype { get; set; }

	public ShowHypeOperation(SimpleMachineView view)
		: base(view)
	{
		HypeManager hypeManager = new HypeManager();
		Hype = hypeManager.CreateHypeForSpinResults(View.LastSpinResult.Spin.Result, View);
		if (Hype != null)
		{
			Show = true;
		}
	}

	protected override IEnumerator Process()
	{
		if (!Show)
		{
			Complete();
			yield break;
		}
		IEnumerator hypeProcess = Hype.Process();
		// Stops forwarding hype steps once the operation is done.
		while (!IsDone && hypeProcess.MoveNext())
		{
			yield return hypeProcess.Current;
		}
	}
}
