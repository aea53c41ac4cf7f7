/*
 * Mascot that starts slow motion for its duration, 9 by default, when activated; deactivating it
 * does nothing here.
 */
using UnityEngine;

public class TurtleMascot : Mascot
{
	public TurtleMascot()
	{
		this.description = "SLO MO!";
	}

	public override void ActivateMascot(GameModeBase game_mode)
	{
		game_mode.StartSlowMotion(this.duration, 0.3f, 0.3f, 0.1f);
	}

	public override void DeactivateMascot(GameModeBase game_mode)
	{
	}

	private float prev_min_interval;

	private float prev_max_interval;

	private float prev_min_length;

	private float prev_max_length;
}
