/// <summary>
/// Mascot that doubles the score multiplier when activated and sets it back to 1 when deactivated.
/// </summary>
public class HippoMascot : Mascot
{
	public HippoMascot()
	{
		this.description = "DOUBLE POINTS!";
	}

	public override void ActivateMascot(GameModeBase game_mode)
	{
		game_mode.SetScoreMultiplier(2f);
	}

	public override void DeactivateMascot(GameModeBase game_mode)
	{
		game_mode.SetScoreMultiplier(1f);
	}
}
