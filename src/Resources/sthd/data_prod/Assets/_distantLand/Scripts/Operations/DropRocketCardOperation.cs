/*
 * Grants rocket cards for a spin, passing its bet amount converted to an int. AutoComplete is on,
 * so Execute completes it after Process returns.
 */
using UnityEngine;
using System.Collections;
using Engine;

public class DropRocketCardOperation : MachineViewOperation
{
	private Spin Spin;
	private User User;

	public DropRocketCardOperation(SimpleMachineView view, Spin spin, User user) : base(view)
    {
		Spin = spin;
		User = user;
    }

    protected override IEnumerator Process()
    {
		RocketCardManager.Instance.GrantSpinRocketCards(System.Convert.ToInt32(Spin.BetAmount));
	    yield break;
    }
}
