/*
 * Spawns balls in timed sets. Update counts down any pause, then the gap between sets, then drains
 * ball_queue, which holds copies of registered BallPath templates. Each queued delay is the wait
 * after the ball before it, scaled by speed. When the queue empties, Update raises OnSetComplete
 * and arms set_interval_timer; a later frame that finds the queue empty builds a new random set.
 * InjectBall pushes an extra ball to the front, and SpawnBall creates a ball, gives it velocity
 * and spin, and announces it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BallDispatcher : MonoBehaviour
{
	public BallDispatcher()
	{
		// Each construction overwrites the static instance, so it points at the latest dispatcher.
		BallDispatcher.instance = this;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		if (!this.active)
		{
			return;
		}
		// The pause timer and then the set gap each return early while running, so queue delays
		// stay frozen during them.
		if (this.pause_time > 0f)
		{
			this.pause_time -= deltaTime;
			return;
		}
		if (this.set_interval_timer > 0f)
		{
			this.set_interval_timer -= deltaTime;
			return;
		}
		// The queue size is read before spawning, so a set that empties this frame is refilled
		// only on a later frame.
		int count = this.ball_queue.Count;
		if (count > 0)
		{
			// Only the head's delay counts down, at speed times frame time, so each delay is a gap
			// after the previous ball; speed 2 halves every gap.
			this.ball_queue.First.Value.delay -= this.speed * deltaTime;
			// Balls behind the head spawn in the same frame only if their own delay is already
			// zero or less.
			while (this.ball_queue.Count > 0 && this.ball_queue.First.Value.delay <= 0f)
			{
				BallPath ball_path = this.ball_queue.First.Value;
				this.SpawnBall(ball_path.type, ball_path.location, ball_path.velocity);
				this.ball_queue.RemoveFirst();
			}
			if (this.ball_queue.Count == 0)
			{
				this.game_world.GetGameEvents().OnSetComplete.Invoke(0);
				this.set_interval_timer = this.set_interval;
			}
		}
		if (count <= 0)
		{
			// With the defaults 3 and 8, the integer Random.Range gives 0 to 4, so a set has 3 to
			// 7 balls.
			this.GenerateBallQueue(this.min_set_length + UnityEngine.Random.Range(0, this.max_set_length - this.min_set_length));
		}
	}

	public void RegisterBallPaths(List<BallPath> ball_paths)
	{
		this.available_paths.AddRange(ball_paths);
	}

	public void DeregisterAllPaths()
	{
		this.available_paths.Clear();
	}

	public List<BallPath> GetPaths()
	{
		return this.available_paths;
	}

	public void GenerateBallQueue(int max_balls)
	{
		this.ball_queue.Clear();
		int count = this.available_paths.Count;
		// With no registered paths the queue stays empty, and Update calls this again every frame.
		if (count <= 0)
		{
			return;
		}
		for (int i = 0; i < max_balls; i++)
		{
			int index = UnityEngine.Random.Range(0, count);
			// The template is copied, so the per-ball delay never changes the registered path.
			BallPath ballPath = new BallPath { type = this.available_paths[index].type, location = this.available_paths[index].location, velocity = this.available_paths[index].velocity };
			ballPath.delay = this.min_ball_interval + UnityEngine.Random.Range(0f, this.max_ball_interval - this.min_ball_interval);
			this.ball_queue.AddLast(ballPath);
		}
	}

	public void Pause(float newPauseTime)
	{
		this.pause_time = newPauseTime;
	}

	public void SetSpeed(float newSpeed)
	{
		this.speed = newSpeed;
	}

	public void SetActive(bool newActive)
	{
		this.active = newActive;
	}

	public void BallSetComplete()
	{
		this.sets_completed++;
	}

	public void InjectBall(string type, Vector3 location, Vector2 velocity)
	{
		BallPath ballPath = new BallPath();
		ballPath.type = type;
		ballPath.location = location;
		ballPath.velocity = velocity;
		ballPath.delay = 0f;
		this.InjectBall(ballPath);
	}

	public void InjectBall(BallPath ball_path)
	{
		if (this.ball_queue.Count == 0)
		{
			ball_path.delay = this.min_ball_interval + UnityEngine.Random.Range(0f, this.max_ball_interval - this.min_ball_interval);
			this.ball_queue.AddLast(ball_path);
			return;
		}
		// The injected ball takes over the head's remaining delay and the old head gets a fresh
		// gap. With 0.3 left on the head, the injected ball spawns after 0.3 and the old head
		// follows 0.4 to 1 later with the default interval.
		ball_path.delay = this.ball_queue.First.Value.delay;
		this.ball_queue.First.Value.delay = this.min_ball_interval + UnityEngine.Random.Range(0f, this.max_ball_interval - this.min_ball_interval);
		this.ball_queue.AddFirst(ball_path);
	}

	public void SetBallInterval(float min_interval, float max_interval)
	{
		this.min_ball_interval = min_interval;
		this.max_ball_interval = max_interval;
	}

	public void SetBallSetLength(float min_length, float max_length)
	{
		// Fractions are truncated, so 3.9 becomes 3.
		this.min_set_length = (int)min_length;
		this.max_set_length = (int)max_length;
	}

	public void GetBallIntervals(out float min_interval, out float max_interval)
	{
		min_interval = this.min_ball_interval;
		max_interval = this.max_ball_interval;
	}

	public void GetBallSetLengths(out float min_length, out float max_length)
	{
		min_length = this.min_set_length;
		max_length = this.max_set_length;
	}

	public float GetBallSetInterval()
	{
		return this.set_interval;
	}

	public void SetBallSetInterval(float interval)
	{
		this.set_interval = interval;
	}

	public void ClearSet()
	{
		this.ball_queue.Clear();
		// With the timer zeroed, the next active, unpaused Update sees an empty queue and builds a
		// new set at once, without raising OnSetComplete.
		this.set_interval_timer = 0f;
	}

	public GameObject SpawnBall(string ball_type, Vector3 position, Vector2 velocity)
	{
		GameObject ball = null;
		if (ball_type == "StandardBall")
		{
			ball = this.game_world.InstanceObject("StandardBallPhysics", position, Quaternion.identity);
			PhysicsAttachment physicsAttachment = ball.AddComponent<PhysicsAttachment>();
			string prefab_path = "Content/Balls/" + Global.currentBall + "/Ball.prefab";
			AssetBundle bundle = AssetLoader.GetBundle(Global.currentBall);
			physicsAttachment.CreateAttachment(AssetLoader.Load<GameObject>(bundle, prefab_path));
			if (ball != null)
			{
				ball.transform.position = position;
				ball.transform.rotation = Quaternion.identity;
				ball.transform.SetParent(this.game_world.instantiatedParent);
			}
		}
		else
		{
			ball = this.game_world.InstanceObject(ball_type, position, Quaternion.identity);
		}
		if (ball != null)
		{
			Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
			body.velocity = velocity * SIFGameWorld.velocityMultiplier;
			// Angular velocity is a random 70 to 210, in Rigidbody2D's degrees per second.
			body.angularVelocity = (1f + UnityEngine.Random.Range(0f, 2f)) * 70f;
			this.game_world.GetGameEvents().OnBallSpawned.Invoke(ball);
		}
		return ball;
	}

	public static BallDispatcher instance;

	public SIFGameWorld game_world;

	public LinkedList<BallPath> ball_queue = new LinkedList<BallPath>();

	public List<BallPath> available_paths = new List<BallPath>();

	public Dictionary<int, Vector3> spawn_locations = new Dictionary<int, Vector3>();

	public float min_ball_interval = 0.4f;

	public float max_ball_interval = 1f;

	public int min_set_length = 3;

	public int max_set_length = 8;

	public float set_interval = 1f;

	public float pause_time;

	public float speed = 1f;

	public bool active = true;

	public float set_interval_timer;

	public int sets_completed;
}
