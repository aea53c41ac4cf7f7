/*
 * Keeps a static reference to the most recently constructed instance.
 */
using UnityEngine;


public class OpenFeint : MonoBehaviour
{
    public static OpenFeint instance;

        public OpenFeint()
        {
                OpenFeint.instance = this;
        }
}
