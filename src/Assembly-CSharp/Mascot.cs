/*
 * Base for timed mascots. Subclasses override the activate, update and deactivate hooks, which do
 * nothing here, and duration defaults to 9.
 */
using UnityEngine;

public class Mascot
{
	public string GetDescription()
	{
		return this.description;
	}

	public float GetDuration()
	{
		return this.duration;
	}

	public virtual void ActivateMascot(GameModeBase game_mode)
	{
	}

	public virtual void Update(GameModeBase game_mode, float delta_time)
	{
	}

	public virtual void DeactivateMascot(GameModeBase game_mode)
	{
	}

	public string description = "Go Mascot!";

	public float duration = 9f;
}
