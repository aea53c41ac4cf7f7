/*
 * Moves grabbed balls with the player's fingers. Grab attaches a ball to a touch id, creating one
 * DragInstance per touch that holds up to balls_per_touch balls, a smoothed unit direction of
 * finger movement and a looping swipe sound. Each frame Update converts every held touch to Box2D
 * coordinates, refreshes that direction, and sets each ball's velocity so it reaches the finger.
 * The Drop overloads detach balls, put their BallState to sleep so Grab refuses them for a while,
 * and give them a release velocity; once a touch holds no balls, its instance is deleted and its
 * sound stopped. Update must run before Grab, since Grab uses the game_world and ball_input that
 * Update fills in.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-touch drag state; the entry is removed from the dictionary as soon as its balls list becomes
/// empty.
/// </summary>
public class DragInstance
{
    public GameObject touch_effect;
    public Vector2 touch_position;
    public Vector2 previous_touch_position;
    public Vector2 touch_velocity;
    public List<Rigidbody2D> balls = new List<Rigidbody2D>();
    public AudioHandle ball_swipe_sound;
}

public class BallDragBehaviour:MonoBehaviour
{
    SIFGameWorld game_world;
    BallInputBehaviour ball_input;

    /// <summary>
    /// Keyed by finger id; a ball sits in at most one list because Grab refuses any ball that
    /// Dragging already finds.
    /// </summary>
    Dictionary<int, DragInstance> drag_instances = new Dictionary<int, DragInstance>();

    public float drag_force;
    public float let_go_force;
    public float blend_speed;

    int balls_per_touch = 1;

    int prev_num_touches = 0;

    void Start()
    {
        SIFGameWorld.instance.GetGameEvents().OnObjectDestroyed.AddListener(OnObjectDestroyed);
    }

    /// <summary>
    /// Registered in Start; a destroyed ball that is being dragged is released with no sleep, so
    /// its drag entry does not keep a dead body.
    /// </summary>
    void OnObjectDestroyed(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        Rigidbody2D ball = go.GetComponent<Rigidbody2D>();
        if (ball)
        {
            Drop(ball, 0.0f);
        }
    }

    /// <summary>
    /// Returns the finger id of the first drag instance holding the body, or -1 when no touch holds
    /// it; the Drop overloads treat -1 as nothing to release.
    /// </summary>
    int GetTouchId(Rigidbody2D body)
    {
        foreach (KeyValuePair<int, DragInstance> valuePair in drag_instances)
        {
            List<Rigidbody2D> balls = valuePair.Value.balls;
            if (balls.Contains(body))
            {
                return valuePair.Key;
            }
        }

        return -1;
    }

    Rigidbody2D GetBall(int touch_id, int index)
    {
        if (drag_instances.ContainsKey(touch_id))
        {
            return drag_instances[touch_id].balls[index];
        }

        return null;
    }

    void SetNumBallsPerTouch(int count)
    {
        balls_per_touch = count;
    }

    public int GetNumBalls(int touch_id)
    {
        if (!drag_instances.ContainsKey(touch_id))
        {
            return 0;
        }

        return drag_instances[touch_id].balls.Count;
    }

    public int GetTotalNumBalls()
    {
        int count = 0;
        foreach (KeyValuePair<int, DragInstance> valuePair in drag_instances)
        {
            count += valuePair.Value.balls.Count;
        }
        return count;
    }

    void Update()
    {
        game_world = SIFGameWorld.instance;

        float delta_time = Time.unscaledDeltaTime;

        if(!ball_input)
        {
            ball_input = gameObject.GetComponent<BallInputBehaviour>();
        }

        // Touches not present this frame are skipped, not removed; their balls stay attached until
        // some Drop call releases them.
        foreach (KeyValuePair<int, DragInstance> valuePair in drag_instances)
        {
            int touch_id = valuePair.Key;

            Touch touch;
            if (GetTouchById(touch_id, out touch))
            {
                DragInstance drag_instance = valuePair.Value;

                // Get local touch position
                drag_instance.touch_position = game_world.ScreenToBox2d(touch.position.x, touch.position.y);

                // Retrieve updated touch velocity
                UpdateTouchVelocity(delta_time, drag_instance);

                // Drags each ball towards the touch position
                DragBalls(delta_time, drag_instance);

                // Must come after UpdateTouchVelocity, which measures this frame's movement
                // against the previous position stored here.
                drag_instance.previous_touch_position = drag_instance.touch_position;
            }
        }

        prev_num_touches = KrInput.touchCount;
    }

    bool GetTouchById(int id, out Touch foundTouch)
    {
        foreach (Touch touch in KrInput.touches)
        {
            if (touch.fingerId == id)
            {
                foundTouch = touch;
                return true;
            }
        }

        foundTouch = new Touch();
        return false;
    }

    public bool Dragging(Rigidbody2D ball)
    {
        foreach (KeyValuePair<int, DragInstance> valuePair in drag_instances)
        {
            List<Rigidbody2D> some_balls = valuePair.Value.balls;
            if (some_balls.Contains(ball))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Succeeds only when no touch holds the ball, this touch holds fewer than balls_per_touch
    /// balls, and the ball's BallState is not asleep; it then marks the ball held and touched.
    /// </summary>
    public bool Grab(Rigidbody2D body, int touch_id)
    {
        if (!Dragging(body) && GetNumBalls(touch_id) < balls_per_touch)
        {
            Touch touch;
            GetTouchById(touch_id,out touch);

            GameObject game_object = body.gameObject;
            BallState ball = game_object.GetComponent<BallState>();

            if (!ball.IsAsleep())
            {
                ball.ball_held = true;
                ball.ball_touched = true;
                Vector2 touch_position = game_world.ScreenToBox2d(touch.position.x, touch.position.y);
                // Throws if BallInputBehaviour is not tracking this touch id, so a grab relies on
                // that component having seen the touch first.
                Vector2 previous_touch_position = ball_input.GetPreviousTouchPosition(touch_id);

                // New drag instance
                if (!drag_instances.ContainsKey(touch_id))
                {
                    DragInstance instance = new DragInstance();
                    instance.balls.Add(body);
                    instance.previous_touch_position = previous_touch_position;
                    instance.touch_position = touch_position;
                    // The starting direction is the touch's last step, normalized; with no
                    // movement, Unity's Normalize leaves it at zero.
                    instance.touch_velocity = touch_position - previous_touch_position;
                    instance.touch_velocity.Normalize();
					
					instance.ball_swipe_sound = AudioManager.PlaySound("ball_swipe_loop", 0.0f,0.0f);
                    drag_instances.Add(touch_id, instance);
                }
                // Existing drag instance
                else
                {
                    var some_balls = drag_instances[touch_id].balls;

                    some_balls.Add(body);
                }

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Call this if, for example, the ball dies. Releases the ball at its current speed in the touch's direction.
    /// </summary>
    /// <param name="body"></param>
    /// <param name="sleep_time"></param>
    public bool Drop(Rigidbody2D body, float sleep_time)
    {
        int found_touch_id = GetTouchId(body);
        if (found_touch_id != -1)
        {
            Vector2 velocity = Vector2.zero;

            if (body != null)
            {
                // Keeps the ball's current speed but points it along the touch direction: a ball
                // moving at 5 with touch direction (0.6, 0.8) is released at (3, 4).
                velocity = body.velocity.magnitude * drag_instances[found_touch_id].touch_velocity;
            }

            return Drop(body,sleep_time, velocity);
        }

        return false;
    }

    /// <summary>
    /// Call this when the touch has stopped, for example.
    /// </summary>
    /// <param name="body"></param>
    /// <param name="sleep_time"></param>
    /// <param name="velocity">The velocity the ball is released with.</param>
    public bool Drop(Rigidbody2D body, float sleep_time, Vector2 velocity)
    {
        int found_touch_id = GetTouchId(body);
        if (found_touch_id != -1)
        {
            DragInstance drag_instance = drag_instances[found_touch_id];

            if (drag_instance.balls.Contains(body))
            {
                drag_instance.balls.Remove(body);
            }

            if (body != null)
            {
                GameObject game_object = body.gameObject;
                BallState ball = game_object.GetComponent<BallState>();

                ball.ball_held = false;
                ball.Sleep(sleep_time);

                body.velocity = velocity;
            }

            // The instance owns the swipe sound, so the sound is stopped exactly when the last
            // ball leaves and the entry is removed.
            if (drag_instance.balls.Count == 0)
            {
                drag_instance.ball_swipe_sound.Stop(false);
                drag_instances.Remove(found_touch_id);
            }
            return true;
        }

        return false;
    }

    public bool Drop(int touch_id, float sleep_time)
    {
        if (drag_instances.ContainsKey(touch_id))
        {
            DragInstance drag_instance = drag_instances[touch_id];
            // Each Drop removes balls[0] from this list, so the loop ends when the list is empty;
            // the last Drop also removes the dictionary entry.
            while (drag_instance.balls.Count > 0)
            {
                Drop(drag_instance.balls[0],sleep_time);
            }
            return true;
        }
        return false;
    }

    public bool Drop(int touch_id, float sleep_time, Vector2 ball_velocity)
    {
        if (drag_instances.ContainsKey(touch_id))
        {
            DragInstance drag_instance = drag_instances[touch_id];
            while (drag_instance.balls.Count > 0)
            {
                Drop(drag_instance.balls[0],sleep_time, ball_velocity);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike DropBalls, this clears every drag without touching the balls, so their ball_held
    /// flags, sleep times and velocities stay as they were.
    /// </summary>
    public void ForceDropBalls()
    {
        foreach (DragInstance drag_instance in drag_instances.Values)
        {
            drag_instance.ball_swipe_sound.Stop(false);
        }
        drag_instances.Clear();
    }


    public void DropBalls(float sleep_time)
    {
        while (drag_instances.Count > 0)
        {
            // Dropping a touch's balls removes its key, which would break a running enumeration,
            // so each pass handles only the first key and then starts a new enumeration.
            foreach (var pair in drag_instances)
            {
                Drop(pair.Key,sleep_time);
                break;
            }
        }
    }

    public void DropBalls(float sleep_time, Vector2 velocity)
    {
        while (drag_instances.Count > 0)
        {
            foreach (var pair in drag_instances)
            {
                Drop(pair.Key,sleep_time, velocity);
                break;
            }
        }
    }

    /// <summary>
    /// Blends the stored direction (weight 0.9) with this frame's finger velocity (weight 0.1) and
    /// keeps only the direction. Example: stored (1, 0), finger moved (0, 0.1) in 0.02 s gives (0,
    /// 5); 0.9·(1,0) + 0.1·(0,5) = (0.9, 0.5), normalized to about (0.87, 0.49). The stored vector
    /// is a unit vector while the new one is a raw speed, so fast moves quickly dominate.
    /// </summary>
    void UpdateTouchVelocity(float delta_time, DragInstance drag_instance)
    {
        Vector2 prev_pos = drag_instance.previous_touch_position;
        float drag = (0.9f);
        Vector2 velocity = drag_instance.touch_velocity;
        Vector2 diff = (drag_instance.touch_position - prev_pos);
        // delta_time is unscaled, so the measured finger speed does not change with
        // Time.timeScale.
        Vector2 current_vector = new Vector2(diff.x / delta_time, diff.y / delta_time);

        velocity *= drag;
        current_vector *= 1 - drag;

        // Adding velocity vectors
        drag_instance.touch_velocity = velocity + current_vector;
        drag_instance.touch_velocity.Normalize();
    }

    void DragBalls(float delta_time, DragInstance drag_instance)
    {
        List<Rigidbody2D> some_balls = drag_instance.balls;
        foreach (Rigidbody2D ball in some_balls)
        {
            if (ball == null)
            {
                continue;
            }

            Vector2 diff = drag_instance.touch_position - ball.position;
            float frame_time = Time.deltaTime;
            // The velocity covers the whole gap in one Time.deltaTime frame: a gap of (0.5, 0)
            // with a 0.02 s frame gives (25, 0). BallState.Update clamps speeds above its cap,
            // which can limit this.
            Vector2 velocity = new Vector2(diff.x / frame_time, diff.y / frame_time);
            ball.velocity = velocity;
            // Wakes a sleeping physics body so it responds to the new velocity.
            ball.WakeUp();
        }
    }

    public int GetNumBallsPerTouch()
    {
        return balls_per_touch;
    }
}
