using UnityEngine;

public class DestroyWhenParticlesFinished : MonoBehaviour
{
    // ParticleSystem component attached to this or any child object
    ParticleSystem myParticleSystem;

    // Use this for initialization
    void Start()
    {
        // Store reference to component that is attached to this or any child object
        myParticleSystem = GetComponentInChildren<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        // Check if ParticleSystem finished playing
        if (!myParticleSystem.isPlaying)
        {
            // Delete this object
            Destroy(gameObject);
        }
    }
}
