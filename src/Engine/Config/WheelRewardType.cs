/*
 * Wheel reward kinds; GameConfig's WheelRewardPayouts maps each kind to a number.
 */
namespace Engine.Config
{
	public enum WheelRewardType
	{
		CREDITS_SMALL,
		CREDITS_MEDIUM,
		CREDITS_LARGE,
		CREDITS_HUGE,
		BONUS,
		XP_SMALL,
		XP_BONUS,
		RESPIN
	}
}
