/*
 * Adds the rotation vector to the local Euler angles every frame, so the turning speed depends on
 * frame rate.
 */
using UnityEngine;

public class Effect_Rotate : MonoBehaviour
{
	public Vector3 rotation = new Vector3(1f, 0f, 0f);

	private void Update()
	{
		Vector3 localEulerAngles = base.gameObject.transform.localEulerAngles;
		localEulerAngles += this.rotation;
		base.gameObject.transform.localRotation = Quaternion.Euler(localEulerAngles);
	}
}
