/*
 * Counts a popup's lifetime down, raises the popup-expired event unless callExpired is off, then
 * removes this component.
 */
using UnityEngine;

public class PopupLifeTime : MonoBehaviour {
	public float lifeTime;
	public float lifeTimer;
	public bool callExpired = true;

	// Update is called once per frame
	void Update () {
		if (lifeTime > 0 && lifeTimer > 0) {
			lifeTimer -= Time.deltaTime;
			if (lifeTimer <= 0) {
				if (callExpired) {
					SIFGameWorld.instance.GetGameEvents().OnPopupExpired.Invoke(gameObject);
				}
				Destroy(this);
				return;
			}
		}
	}
}
