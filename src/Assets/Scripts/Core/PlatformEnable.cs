using UnityEngine;

public class PlatformEnable : MonoBehaviour
{
	public enum Platform
	{
		ANDROID,
		IOS,
	}

	public Platform[] platforms;

    void Start()
    {
        bool keep = false;

		foreach (Platform platform in platforms)
		{
#if UNITY_ANDROID
			if (platform == Platform.ANDROID)
			{
				keep = true;
				break;
			}
#endif

#if UNITY_IPHONE
			if (platform == Platform.IOS)
			{
				keep = true;
				break;
			}
#endif
		}

        if (keep)
        {
	        gameObject.SetActive(true);
        }
        else
        {
	        gameObject.SetActive(false);
        }
    }
}
