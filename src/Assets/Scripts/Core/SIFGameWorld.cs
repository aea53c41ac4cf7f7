using System.Collections.Generic;
using UnityEngine;

// The game scene's world: spawns the named prefabs, steps the 2D ("Box2D") physics at the game's simulation speed,
// keeps the live balls and the hoop centre, and converts between the coordinate spaces:
// - Box2D: the physics bodies' positions; the world (where the visual objects stand) uses the same units and origin.
// - screen: pixels from the bottom-left corner; the screen shows a Box2D area 12 units high centred on (9.5, 6),
//   so balls thrown from y = 0 come in at the bottom edge.
// - HUD canvas (UI): pixels from the centre of the screen; hudCanvasRect.sizeDelta holds the half extents.
public class SIFGameWorld : MonoBehaviour
{
    public const string PLAYER_OBJECT = "Player";
    public const string BACKBOARD_PHYSICS_OBJECT = "BackboardPhysics";
    public const string HOOP_PHYSICS_OBJECT = "HoopPhysics";
    public const string BOLT_OBJECT = "BoltPhysics";
    public const string BAD_BALL_SWAT_EFFECT = "BadBallSwat";

    const float SCREEN_HEIGHT_BOX2D = 12f;
    static readonly Vector2 SCREEN_CENTER_BOX2D = new Vector2(9.5f, 6f);

    public static SIFGameWorld instance;
    public static float velocityMultiplier = 1f;

    public GameEventManager game_events;
    public Camera gameCamera;
    public Camera environmentCamera;
    public RectTransform hudCanvasRect;
    public Transform instantiatedParent;
    public GameObject overtime_background;
    public List<BallState> ballsSpawned = new List<BallState>();

    float simulation_speed = 1f;
    Vector3 hoop_center;

    void Awake()
    {
        instance = this;
        Physics2D.autoSimulation = false;
    }

    void FixedUpdate()
    {
        Physics2D.Simulate(Time.fixedDeltaTime * simulation_speed);
    }

    public GameEventManager GetGameEvents()
    {
        return game_events;
    }

    public GameObject InstanceObject(string name, Vector3 position, Quaternion rotation)
    {
        GameObject obj = Instantiate(Prefabs.Get(name));
        obj.transform.SetParent(instantiatedParent, false);
        obj.transform.position = position;
        obj.transform.rotation = rotation;

        BallState ball = obj.GetComponent<BallState>();
        if (ball != null)
        {
            ballsSpawned.Add(ball);
        }
        return obj;
    }

    public void DestroyObject(GameObject obj)
    {
        game_events.OnObjectDestroyed.Invoke(obj);
        Destroy(obj);
    }

    public void DestroyAllBalls()
    {
        foreach (BallState ball in ballsSpawned)
        {
            if (ball != null)
            {
                DestroyObject(ball.gameObject);
            }
        }
        ballsSpawned.Clear();
    }

    public void SetGravity(float gravity)
    {
        Physics2D.gravity = new Vector2(0f, gravity);
    }

    public void SetSimulationSpeed(float speed)
    {
        simulation_speed = speed;
    }

    public float GetSimulationSpeed()
    {
        return simulation_speed;
    }

    public Vector3 GetHoopCenter()
    {
        return hoop_center;
    }

    public void SetHoopCenter(Vector3 center)
    {
        hoop_center = center;
    }

    public float GetScreenWidth()
    {
        return Screen.width;
    }

    public float GetScreenHeight()
    {
        return Screen.height;
    }

    float PixelsPerUnit()
    {
        return Screen.height / SCREEN_HEIGHT_BOX2D;
    }

    public Vector2 ScreenToBox2d(float x, float y)
    {
        return SCREEN_CENTER_BOX2D + ScreenToUICoordinates(new Vector2(x, y)) * (1f / PixelsPerUnit());
    }

    public Vector2 GetTouchPositionBox2D(int touch_index)
    {
        Touch touch = KrInput.GetTouch(touch_index);
        return ScreenToBox2d(touch.position.x, touch.position.y);
    }

    public Vector2 WorldToBox2DPosition(float x, float y, float z)
    {
        return new Vector2(x, y);
    }

    public Vector3 GetWorldPositionBox2D(Vector2 position)
    {
        return new Vector3(position.x, position.y, 0f);
    }

    public Vector3 ScreenToWorldPosition(float x, float y, float z)
    {
        Vector3 position = GetWorldPositionBox2D(ScreenToBox2d(x, y));
        position.z = z;
        return position;
    }

    public Vector3 WorldToScreenCoordinates(Vector3 position)
    {
        Vector2 offset = (WorldToBox2DPosition(position.x, position.y, position.z) - SCREEN_CENTER_BOX2D) * PixelsPerUnit();
        return new Vector3(Screen.width * 0.5f + offset.x, Screen.height * 0.5f + offset.y, 0f);
    }

    public Vector2 ScreenToUICoordinates(Vector2 position)
    {
        return new Vector2(position.x - Screen.width * 0.5f, position.y - Screen.height * 0.5f);
    }

    public Vector2 WorldToUICoordinates(Vector3 position)
    {
        return ScreenToUICoordinates(WorldToScreenCoordinates(position));
    }
}
