/*
 * Pushes its Rigidbody2D with a constant force each physics step and removes itself after duration
 * seconds; with a duration of zero or less it never removes itself.
 */
using UnityEngine;

public class ForceComponent:MonoBehaviour
{
    public Vector3 direction;
    public float duration;

    void FixedUpdate()
    {
        float delta_time = Time.deltaTime;

        // Returning here also pauses the duration countdown while the simulation is stopped.
        if (SIFGameWorld.instance.GetSimulationSpeed() <= 0)
        {
            return;
        }

        Rigidbody2D rigidbody = gameObject.GetComponent<Rigidbody2D>();
        if (rigidbody != null)
        {
            rigidbody.AddForce(new Vector2(direction.x, direction.y));
        }

        if (duration > 0)
        {
            duration -= delta_time;

            if (duration < 0)
            {
                Destroy(this);
            }
        }
    }
}
