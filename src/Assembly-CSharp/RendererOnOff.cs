/*
 * Blinks a renderer, showing it for onTime and hiding it for offTime. Each time the component is
 * enabled it restarts in the state that InitiallyOn sets.
 */
using UnityEngine;

public class RendererOnOff : MonoBehaviour
{
	private void OnEnable()
	{
		if (this.InitiallyOn)
		{
			this.renderer.enabled = true;
			this.currentOnTime = this.onTime;
			return;
		}
		this.renderer.enabled = false;
		this.currentOffTime = this.offTime;
	}

	private void Update()
	{
		if (Global.CountDown(ref this.currentOnTime))
		{
			this.renderer.enabled = false;
			this.currentOffTime = this.offTime;
			// Zeroing the finished timer and returning keeps only one phase counting at a time.
			this.currentOnTime = 0f;
			return;
		}
		if (Global.CountDown(ref this.currentOffTime))
		{
			this.renderer.enabled = true;
			this.currentOnTime = this.onTime;
			this.currentOffTime = 0f;
		}
	}

	public bool InitiallyOn = true;

	public Renderer renderer;

	public float onTime = 2f;

	public float offTime = 2f;

	private float currentOnTime;

	private float currentOffTime;
}
