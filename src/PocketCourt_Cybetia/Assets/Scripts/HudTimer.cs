using UnityEngine;
using UnityEngine.UI;

// The HUD's countdown (Time Attack): shown once set, counts down to zero unless the game is paused.
public class HudTimer : MonoBehaviour
{
	public Text label;
	public float time;
	bool paused;

	void Update()
	{
		if (!paused && time > 0f) {
			time = Mathf.Max(0f, time - Time.deltaTime);
			label.text = "" + (int)(time + 0.99f);
		}
	}

	public void SetTime(float time)
	{
		this.time = time;
		label.text = "" + (int)(time + 0.99f);
		gameObject.SetActive(true);
	}

	public void SetPaused(bool paused)
	{
		this.paused = paused;
	}

	public void Reset()
	{
		time = 0f;
		gameObject.SetActive(false);
	}
}
