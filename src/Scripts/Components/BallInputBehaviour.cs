/*
 * Turns raw touches into ball-touch events. Each frame, unless put to sleep, it reads the first
 * max_touches touches, converts them to Box2D coordinates, keeps each finger's previous and
 * current position, and reports through OnFingerTouchedBall every ball near the finger or swept by
 * its movement. It then reports fingers that are gone through OnFingerLifted and forgets them.
 * BallDragBehaviour reads the stored previous positions when it grabs a ball.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchInstance
{
    public Vector2 previous_position;
    public Vector2 current_position;
}

public class BallInputBehaviour:MonoBehaviour
{
    Dictionary<int, TouchInstance> touch_instances = new Dictionary<int, TouchInstance>();

    public int max_touches = 1;
    public float grab_radius = 1f;

    int prev_num_touches = 0;

    float time_to_sleep = 0f;

    SIFGameWorld game_world;

    void Start()
    {
        game_world = SIFGameWorld.instance;
    }

    /// <summary>
    /// Pauses handling of new touches for length seconds of scaled time; the lifted-finger cleanup
    /// below still runs while asleep.
    /// </summary>
    public void Sleep(float length)
    {
        time_to_sleep = length;
    }

    void Update()
    {
        float delta_time = Time.deltaTime;

        // Ignore new inputs while asleep
        if (time_to_sleep > 0)
        {
            time_to_sleep -= delta_time;
        }
        else
        {
            int num_touches = Mathf.Min(max_touches,KrInput.touchCount);

            for (int i = 0 ; i < num_touches ; i++)
            {
                Touch current_touch = KrInput.touches[i];
                int touch_id = current_touch.fingerId;

                // A fresh instance replaces the stored one each frame; a finger seen for the first
                // time gets a previous position equal to its current one, so its sweep has zero
                // length.
                TouchInstance instance = new TouchInstance();
                instance.current_position = game_world.ScreenToBox2d(current_touch.position.x, current_touch.position.y);
                instance.previous_position = instance.current_position;

                // Existing touch, retrieve existing data
                if (touch_instances.ContainsKey(touch_id))
                {
                    instance.previous_position = touch_instances[touch_id].current_position;
                }
                touch_instances[touch_id] = instance;

                IntersectBalls(instance, touch_id);
            }
        }

        // disposed of touch_instances
        List<int> touch_ids_to_delete = new List<int>();
        // Removal is deferred to a second list because removing from the dictionary while
        // enumerating it would throw.
        foreach (KeyValuePair<int, TouchInstance> valuePair in touch_instances)
        {
            int touch_id = valuePair.Key;
            Touch touch;
            if (!GetTouchById(touch_id, out touch))
            {
                game_world.GetGameEvents().OnFingerLifted.Invoke(touch_id);
                touch_ids_to_delete.Add(touch_id);
            }
        }

        // clean up.
        foreach(int touch_id in touch_ids_to_delete)
        {
            touch_instances.Remove(touch_id);
        }
        touch_ids_to_delete.Clear();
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

    bool PointInsideTouchRadius(Rigidbody2D body, Vector2 world_point, float radius)
    {
        if(body == null)
        {
            return false;
        }

        float distance = (world_point - body.position).magnitude;

        return distance < radius;
    }

    bool BallSwiped(Rigidbody2D body, Vector2 p1, Vector2 p2)
    {
        return false;
    }

    void IntersectBalls(TouchInstance touch_instance, int touch_id)
    {
        Vector2 point = touch_instance.current_position;
        Vector2 previous_point = touch_instance.previous_position;

        List<GameObject> balls_hit = new List<GameObject>();
		
        // Ball circle intersections
        foreach(BallState ball_state in game_world.ballsSpawned)
        {
			if(ball_state.body)
			{
            	// First test: any ball whose centre is within grab_radius of the current point,
            	// boundary included, counts as hit.
            	if((ball_state.body.position - point).magnitude <= grab_radius)
				{
					balls_hit.Add(ball_state.gameObject);
				}
			}
        }
        
        Vector2 delta = (touch_instance.current_position - touch_instance.previous_position);
        // Second test: sweeps a circle of grab_radius from the previous point to the current one,
        // so a fast finger that jumped past a ball between frames still hits it.
        RaycastHit2D[] cast_results = Physics2D.CircleCastAll(touch_instance.previous_position, 
                                                              grab_radius, 
                                                              delta.normalized, 
                                                              delta.magnitude);

	    foreach (RaycastHit2D cast_result in cast_results)
	    {
            BallState ball_state = cast_result.collider.GetComponent<BallState>();
	        if(ball_state == null)
            {
                continue;
            } 

            // A ball found by both tests is added once, so it fires the event at most once per
            // touch per frame.
            if(balls_hit.Contains(ball_state.gameObject))
            {
                continue;
            }

            balls_hit.Add(ball_state.gameObject);
	    }

        // Activate events once
        foreach (GameObject ball in balls_hit)
        {
            game_world.GetGameEvents().OnFingerTouchedBall.Invoke(ball, touch_id);
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException if the touch id is not tracked.
    /// </summary>
    public Vector2 GetPreviousTouchPosition(int touch_id)
    {
        return touch_instances[touch_id].previous_position;
    }
}
