/*
 * Shifts a material texture's offset by scrollU and scrollV per unit of GameTime.DeltaTime, every
 * frame.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
	private void Update()
	{
		Vector2 offset = this.renderer.material.GetTextureOffset(this.channelName) + new Vector2(GameTime.DeltaTime * this.scrollU, GameTime.DeltaTime * this.scrollV);
		this.renderer.material.SetTextureOffset(this.channelName, offset);
	}

	public Renderer renderer;

	public string channelName = "_MainTex";

	public float scrollU = -2f;

	public float scrollV;
}
