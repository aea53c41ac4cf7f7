/*
 * Fades one colour property of this object's mesh material from a start colour to an end colour
 * over a set time.
 */
using UnityEngine;

public class MaterialColorFader : MonoBehaviour
{
	private Material materialToFade
	{
		get
		{
			// The material is fetched from the MeshRenderer on first use and then kept.
			if (this._materialToFade == null)
			{
				MeshRenderer meshRenderer = base.GetComponent<MeshRenderer>();
				this._materialToFade = meshRenderer.material;
			}
			return this._materialToFade;
		}
		set
		{
			this._materialToFade = value;
		}
	}

	private void Update()
	{
		if (this.fadeTimer > 0f)
		{
			this.fadeTimer -= Time.deltaTime;
			// Clamping at zero makes the last SetColor land exactly on endColor.
			this.fadeTimer = Mathf.Max(0f, this.fadeTimer);
			this.SetColor();
		}
	}

	public void Fade(Color _startColor, Color _endColor, float _fadeTime, string _colorToFade)
	{
		this.startColor = _startColor;
		this.endColor = _endColor;
		this.fadeTimer = (this.fadeTime = _fadeTime);
		this.colorToFade = _colorToFade;
		this.SetColor();
	}

	private void SetColor()
	{
		// The lerp weight runs from 1 down to 0. With fadeTime 2 and 0.5 elapsed it is 0.75, which
		// is three quarters start colour.
		Color color = Color.Lerp(this.endColor, this.startColor, this.fadeTimer / this.fadeTime);
		this.materialToFade.SetColor(this.colorToFade, color);
	}

	private Material _materialToFade;

	private float fadeTime;

	private float fadeTimer;

	private Color startColor;

	private Color endColor;

	private string colorToFade;
}
