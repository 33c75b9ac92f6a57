/// <summary>
/// The "Classic" machine HUD (prefab MachineUI/ClassicMachineSpecificUI): the older name of
/// MissionMachineSpecificUI, kept for the code that still asks for it.
/// </summary>
public class ClassicMachineSpecificUI : MissionMachineSpecificUI
{
}
