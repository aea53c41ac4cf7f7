/*
 * Inspector pairing of a particle type with the ParticleSystem that emits it.
 */
using System;
using UnityEngine;

[Serializable]
public class GlobalParticleSystem
{
	public GlobalParticleSystemType type;

	public ParticleSystem particleSystem;
}
