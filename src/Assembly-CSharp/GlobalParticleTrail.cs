/*
 * Emits bursts of particles at a steady rate through the shared GlobalParticles, from points on a
 * sphere around this object.
 */
using System;
using UnityEngine;

public class GlobalParticleTrail : MonoBehaviour
{
	public GlobalParticleSystemType type;

	public float radius;

	public float minSpeed;

	public float maxSpeed;

	public float rate = 1f;

	public Color32 color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	public int count = 1;

	public float startLifeTime = 0.5f;

	private float rateTimer;

	private void Start()
	{
		if (this.rate != 0f)
		{
			// Turns particles per second into seconds per burst; a rate of zero turns emission
			// off.
			this.rate = 1f / this.rate;
		}
	}

	private void Update()
	{
		this.rateTimer += Time.deltaTime;
		// Long frames emit several bursts to catch up: rate 4 gives 0.25, and a 0.6 frame emits
		// twice and leaves 0.1.
		while (this.rate != 0f && this.rateTimer >= this.rate)
		{
			this.rateTimer -= this.rate;
			ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
			emitParams.position = base.transform.position + UnityEngine.Random.onUnitSphere * this.radius;
			emitParams.velocity = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(this.minSpeed, this.maxSpeed);
			emitParams.startColor = this.color;
			emitParams.startLifetime = this.startLifeTime;
			GlobalParticles.instance.Emit(this.type, emitParams, this.count);
		}
	}
}
