using UnityEngine;

public class DestroyWhenAnimationFinished : MonoBehaviour
{
    // Animation component attached to the same object
    Animation myAnimation;

    // Use this for initialization
    void Start()
    {
        // Store reference to attached component
        myAnimation = GetComponent<Animation>();
    }

    // Update is called once per frame
    void Update()
    {
        // Check if Animation component finished playing
        if (!myAnimation.IsPlaying(myAnimation.clip.name))
        {
            // Delete current object
            Destroy(gameObject);
        }
    }
}
