// What currently holds the player's input (UILogic.Modal).
public enum ModalMode
{
	Off,
	Blocked,
	Dialog,
	UI,
	Machine
}
