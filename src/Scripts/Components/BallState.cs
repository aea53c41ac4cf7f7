/*
 * Per-ball flags and motion bookkeeping read by other game code. Each frame it counts down
 * sleep_time and records the ball's path while held. It watches for the ball passing near two
 * fixed points: air_gordon is checked while held, superman after the ball was touched and
 * released. It also caps the ball's speed by the simulation speed and raises OnBallLeftScreen when
 * the attachment passes a margin around the screen. Releasing the ball starts two timeouts that
 * clear the path history and the air_gordon flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallState:MonoBehaviour
{
    public bool ball_scored = false;
    public bool ball_held = false;
    public bool ball_touched = false;
    public bool ball_touched_backboard = false;
    public bool ball_tossed = false;
    public bool ball_hit_score_trigger = false;
    public bool ball_hit_bottoms_up_trigger = false;
    public bool bottoms_up = false;
    public bool mascot_ball = false;
    public bool air_gordon = false;
    public bool superman = false;
    public float sleep_time = 0.0f;
    public BallType type;

    public float windmill_angle = 0.0f;
    const float REQUIRED_WINDMILL_ANGLE = 4.712389f;
    const float AIR_GORDON_RADIUS = 1.5f;
    const float SUPERMAN_RADIUS = 4f;

    const float AIR_GORDON_TIMEOUT = 0.15f;
    const float GESTURE_TIMEOUT = 0.5f;

    const int MAX_PATH_HISTORY = 200;

    /// <summary>
    /// Filled in Start; Update reads it every frame, so Start must run first.
    /// </summary>
    [HideInInspector]
    public Rigidbody2D body;
    List<Vector2> path_history = new List<Vector2>();
    
    private PhysicsAttachment physicsAttachmentInternal;
    [HideInInspector]
    public PhysicsAttachment physicsAttachment
    {
        get
        {
            if(physicsAttachmentInternal == null)
            {
                physicsAttachmentInternal = GetComponent<PhysicsAttachment>();
            }

            return physicsAttachmentInternal;
        }
        set
        {
            physicsAttachmentInternal = value;
        }
    }

    public int frames_held = 0;
    public float max_velocity = 27.0f;
    Vector2 prev_pos;
    Vector2 prev_prev_pos;
    float air_gordon_timeout = 0;
    float gesture_timeout = 0;

    void Start ()
    {
        body = GetComponent<Rigidbody2D>();
        prev_pos = body.position;
        prev_prev_pos = prev_pos;
    }

    void Update ()
    {
        float delta_time = Time.deltaTime;
        sleep_time -= delta_time;

        Vector2 position = body.position;

        if(ball_held)
        {
            frames_held++;
        
            // Skips the first held frame; later positions are inserted at the front, so index 0 is
            // the newest, and at most MAX_PATH_HISTORY entries are kept.
            if(frames_held > 1)
            {
                path_history.Insert(0, new Vector2(position.x, position.y));

                while(path_history.Count > MAX_PATH_HISTORY)
                {
                    path_history.RemoveAt(path_history.Count - 1);
                }
            }

            UpdateAirGordon(delta_time);

            // Reset on every held frame, so the countdowns only run after release: path history
            // survives 0.5 s and air_gordon 0.15 s past release.
            gesture_timeout = GESTURE_TIMEOUT;
            air_gordon_timeout = AIR_GORDON_TIMEOUT;
        }
        else
        {
            frames_held = 0;

            gesture_timeout -= delta_time;
            air_gordon_timeout -= delta_time;

            if (gesture_timeout < 0)
            {
                path_history.Clear();
            }

            if(air_gordon_timeout < 0)
            {
                air_gordon = false;
            }

            UpdateSuperman();
        }

        Vector2 velocity = body.velocity;
        float magnitude = velocity.magnitude;

        velocity = velocity.normalized;
        float sim_speed = SIFGameWorld.instance.GetSimulationSpeed();
        // The cap scales inversely with simulation speed: max_velocity 27 at speed 0.5 gives 54.
        // At speed zero or below the cap is 0, so any moving ball is stopped.
        float max_velocity = sim_speed > 0 ? this.max_velocity / sim_speed : 0;
        if (magnitude > max_velocity)
        {
            // velocity is the unit direction here, so this sets the speed to exactly the cap.
            velocity *= max_velocity;
            body.velocity = velocity;
        }

        Vector3 screenPos = SIFGameWorld.instance.WorldToScreenCoordinates(physicsAttachment.attachment.transform.position);
        // The margin is 5% of screen width on every side, the vertical edges included; with width
        // 1000 the ball counts as gone at x 1050 or beyond, or at x -50 or below.
        float screenBorderWidth = SIFGameWorld.instance.GetScreenWidth() * 0.05f;
        float maxWidth = SIFGameWorld.instance.GetScreenWidth() + screenBorderWidth;
        float maxHeight = SIFGameWorld.instance.GetScreenHeight() + screenBorderWidth;
        if (screenPos.x >= maxWidth || screenPos.x <= -screenBorderWidth || screenPos.y <= -screenBorderWidth || screenPos.y >= maxHeight)
        {
            // Right and top overshoot is measured from the margin, left and bottom from the screen
            // edge: with width 1000, x 1060 gives 10 and x -60 gives -60.
            Vector2 exit_velocity = new Vector2(screenPos.x > maxWidth ? screenPos.x - maxWidth : screenPos.x < 0 ? screenPos.x : 0,
                                                screenPos.y > maxHeight ? screenPos.y - maxHeight : screenPos.y < 0 ? screenPos.y : 0);

            // The position reported with the event is clamped onto the visible screen.
            screenPos.x = Mathf.Clamp(screenPos.x, 0, SIFGameWorld.instance.GetScreenWidth());
            screenPos.y = Mathf.Clamp(screenPos.y, 0, SIFGameWorld.instance.GetScreenHeight());
            SIFGameWorld.instance.GetGameEvents().OnBallLeftScreen.Invoke(gameObject, screenPos, exit_velocity);
        }
    }

    public void UpdateAirGordon(float delta_time)
    {
        // Once set, air_gordon stays true until the release timeout clears it; comparing squared
        // distances avoids a square root.
        if (!air_gordon)
        {
            Vector2 gordon_point = body.position;
            Vector2 air_gordon_point = new Vector2(9.8f, 6.0f);

            Vector2 displacement = air_gordon_point - gordon_point;

            float squared_distance = (displacement).SqrMagnitude();

            if (squared_distance < AIR_GORDON_RADIUS * AIR_GORDON_RADIUS)
            {
                air_gordon = true;
            }
        }
    }

    public void UpdateSuperman()
    {
        if (ball_touched)
        {
            Vector2 superman_point = body.position;
            Vector2 screen_center = new Vector2(9.5f, 6.0f);

            Vector2 displacement = screen_center - superman_point;

            float squared_distance = (displacement).SqrMagnitude();

            if (squared_distance < SUPERMAN_RADIUS * SUPERMAN_RADIUS)
            {
                superman = true;
            }
        }
    }

    public bool IsAsleep()
    {
        return sleep_time > 0.0f;
    }

    public void Sleep(float time)
    {
        sleep_time = time;
    }

    public string GetBallTypeString()
    {
        switch(type)
        {
            case BallType.STANDARD_BALL: 
                return "ball";
            case BallType.BAD_BALL: 
                return "bad";
        }
        // Any type other than the two listed also maps to "ball".
        return "ball";
    }

    public void ResetBottomsUp()
    {
        bottoms_up = false;
        ball_hit_score_trigger = false;
        ball_hit_bottoms_up_trigger = false;
    }

    public List<Vector2> GetPathHistory()
    {
        // Returns the live list, so callers see later inserts and clears.
        return path_history;
    }
}
