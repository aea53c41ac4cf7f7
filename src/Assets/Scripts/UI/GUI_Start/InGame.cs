/*
 * Clears the bootstrap's cold-boot flag each time this object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGame : MonoBehaviour
{
    private void OnEnable()
    {
        Bootstrap.Instance.IsColdBoot = false;
    }
}
