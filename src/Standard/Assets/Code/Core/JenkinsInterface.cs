/*
 * Holds a static building flag and logs once when the class first initialises.
 */
using UnityEngine;

static public class JenkinsInterface
{
        static public bool building = false;

        static JenkinsInterface()
        {
                Debug.Log("JenkinsInterface Started");
        }
}
