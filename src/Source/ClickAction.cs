// The menu dialog's buttons (MenuEventArgs.ClickAction).
public enum ClickAction
{
	Close,
	Map,
	Purchase,
	Help,
	Support
}
