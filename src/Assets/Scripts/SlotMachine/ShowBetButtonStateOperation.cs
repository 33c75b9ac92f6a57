/// <summary>
/// Enables or disables the bet buttons of the machine HUD (off during bonuses and respins).
/// </summary>
public class ShowBetButtonStateOperation : MachineOperation
{
	public ShowBetButtonStateOperation(SimpleMachineFeature feature, bool enabled)
	{
		Feature = feature;
		Enabled = enabled;
	}

	private SimpleMachineFeature Feature { get; set; }
	private bool Enabled { get; set; }

	protected override void OnSkippedOrCompleted()
	{
		Feature.UpdateBetButtonStates(Enabled);
	}
}
