/*
 * Steps a texture offset through a grid of frames each time stepTimer runs out. It moves along a
 * row, then to the next row, and wraps back to the start.
 */
using UnityEngine;

public class UVStep : MonoBehaviour
{
	private void OnEnable()
	{
		this.currentTimer = this.stepTimer;
		// Step sizes are computed only on enable, so frame counts changed later take effect only
		// after re-enabling.
		this.uStep = 1f / this.widthFrames;
		this.vStep = 1f / this.heightFrames;
	}

	private void Update()
	{
		if (Global.CountDown(ref this.currentTimer))
		{
			Vector2 textureOffset = this.renderer.material.GetTextureOffset(this.channelName);
			textureOffset += new Vector2(this.uStep, 0f);
			// With the default 2 by 2 grid the offsets go (0,0), (0.5,0), (0,0.5), (0.5,0.5) and
			// then back to (0,0).
			if (textureOffset.x >= 1f)
			{
				textureOffset.x = 0f;
				textureOffset.y += this.vStep;
				if (textureOffset.y >= 1f)
				{
					textureOffset.y = 0f;
				}
			}
			this.renderer.material.SetTextureOffset(this.channelName, textureOffset);
			this.currentTimer = this.stepTimer;
		}
	}

	public Renderer renderer;

	public int widthFrames = 2;

	public int heightFrames = 2;

	public float stepTimer = 0.25f;

	public string channelName = "_MainTex";

	private float currentTimer;

	private float uStep;

	private float vStep;
}
