/*
 * Emits into a particle system chosen by type. The single instance is set at construction, and
 * Start indexes the inspector array by type.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalParticles : MonoBehaviour
{
	public GlobalParticles()
	{
		GlobalParticles.instance = this;
	}

	private void Start()
	{
		foreach (GlobalParticleSystem globalParticleSystem in this.systems)
		{
			// Dictionary.Add throws if two entries share a type.
			this.systemDictionary.Add(globalParticleSystem.type, globalParticleSystem);
		}
	}

	public void Emit(GlobalParticleSystemType type, ParticleSystem.EmitParams emitParams, int count)
	{
		GlobalParticleSystem globalParticleSystem;
		this.systemDictionary.TryGetValue(type, out globalParticleSystem);
		// Types missing from the table, or any call before Start, emit nothing.
		if (globalParticleSystem == null)
		{
			return;
		}
		globalParticleSystem.particleSystem.Emit(emitParams, count);
	}

	public static GlobalParticles instance;

	public GlobalParticleSystem[] systems;

	private Dictionary<GlobalParticleSystemType, GlobalParticleSystem> systemDictionary = new Dictionary<GlobalParticleSystemType, GlobalParticleSystem>();
}
