/*
 * Raises an Image's alpha from startAlpha toward endAlpha at fadeSpeed per unit of
 * GameTime.DeltaTime, once startDelay has been counted down to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class Effect_Fade : MonoBehaviour
{
	public float startAlpha;

	public float endAlpha = 1f;

	public float fadeSpeed = 1f;

	public float startDelay;

	private float delay;

	public Image image;

	private void Start()
	{
		this.delay = this.startDelay;
		this.image.color = new Color(this.image.color.r, this.image.color.g, this.image.color.b, this.startAlpha);
	}

	private void Update()
	{
		Global.CountDown(ref this.delay);
		if (this.delay != 0f)
		{
			return;
		}
		// Alpha only rises, so an endAlpha below startAlpha leaves the image unchanged.
		if (this.image.color.a < this.endAlpha)
		{
			Color color = this.image.color;
			color.a += GameTime.DeltaTime * this.fadeSpeed;
			if (color.a > this.endAlpha)
			{
				color.a = this.endAlpha;
			}
			this.image.color = color;
		}
	}
}
