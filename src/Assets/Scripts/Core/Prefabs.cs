using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The game's prefabs, built in code in their plainest form and kept under an inactive holder as templates to clone:
// balls, the player's input, the hoop/backboard/bolt physics, the score triggers, the court and backboard with the
// child paths the game finds. Any other name (effects, ball and mascot art) is a blank placeholder with a renderer.
// Asset paths ("Content/Environments/<id>/Court/Court.prefab") go by their file name.
public static class Prefabs
{
    static GameObject holder;
    static Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();

    public static GameObject Get(string name)
    {
        name = Path.GetFileNameWithoutExtension(name);
        if (holder == null)
        {
            holder = new GameObject("Prefabs");
            holder.SetActive(false);
            templates.Clear();
        }
        GameObject prefab;
        if (!templates.TryGetValue(name, out prefab))
        {
            prefab = Node(name, holder.transform, 0f, 0f);
            Build(prefab);
            templates[name] = prefab;
        }
        return prefab;
    }

    static GameObject Node(string name, Transform parent, float x, float y)
    {
        GameObject node = new GameObject(name);
        node.transform.SetParent(parent, false);
        node.transform.localPosition = new Vector3(x, y, 0f);
        return node;
    }

    static void Build(GameObject prefab)
    {
        switch (prefab.name)
        {
            case "StandardBallPhysics": Ball(prefab, BallType.STANDARD_BALL); break;
            case "BadBall": Ball(prefab, BallType.BAD_BALL); break;
            case "BronzeBall": Ball(prefab, BallType.BRONZE_BALL); break;
            case "SilverBall": Ball(prefab, BallType.SILVER_BALL); break;
            case "GoldBall": Ball(prefab, BallType.GOLD_BALL); break;
            case SIFGameWorld.PLAYER_OBJECT:
                prefab.AddComponent<BallDragBehaviour>();
                prefab.AddComponent<BallInputBehaviour>();
                break;
            case SIFGameWorld.HOOP_PHYSICS_OBJECT:
            {
                Body(prefab);
                GameObject rim = Node("rim", prefab.transform, 0f, 0f);
                CircleCollider2D rim_collider = rim.AddComponent<CircleCollider2D>();
                rim_collider.radius = 0.1f;
                rim_collider.offset = new Vector2(1.2f, 0f);
                rim.AddComponent<HoopPhysics>();
                break;
            }
            case SIFGameWorld.BACKBOARD_PHYSICS_OBJECT:
                Body(prefab);
                prefab.AddComponent<BackboardPhysics>();
                Box(prefab, 4.35f, 1.2f, 0.1f, 2.2f, false);
                break;
            case SIFGameWorld.BOLT_OBJECT: Body(prefab); break;
            case "ScoreTrigger":
                Box(prefab, 2.05f, 1.95f, 0.7f, 0.1f, true);
                prefab.AddComponent<ScoreTrigger>();
                break;
            case "BottomsUpTrigger":
                Box(prefab, 2.05f, 1.1f, 0.7f, 0.1f, true);
                prefab.AddComponent<BottomsUpTrigger>();
                break;
            case "Court": Node("court", prefab.transform, 0f, 0f); break;
            case "Backboard":
            {
                Node("hoop_world_center", Node("hoop_center_node", prefab.transform, 0f, 0f).transform, 1.7f, 1.8f);
                GameObject frame = Node("frame", Node("beam_backboard", Node("backboard_mover", prefab.transform, 0f, 0f).transform, 0f, 0f).transform, 0f, 0f);
                Node("backboard", frame.transform, 1.35f, 2.9f).AddComponent<MeshRenderer>();
                Node("backboard_shattered", frame.transform, 1.35f, 2.9f).SetActive(false);
                Node("hoop_local_center", Node("hoop_mover", frame.transform, 1.4f, 1.8f).transform, 0.3f, 0f);
                break;
            }
            case "basic_ball_trail":
                prefab.AddComponent<MeshFilter>();
                prefab.AddComponent<MeshRenderer>();
                prefab.AddComponent<TrailComponent>();
                break;
            case "Backboard_Bombed":
            case "Mascot":
                break;
            default: prefab.AddComponent<MeshRenderer>(); break;
        }
    }

    static void Ball(GameObject prefab, BallType type)
    {
        prefab.AddComponent<BallState>().type = type;
        prefab.AddComponent<Rigidbody2D>();
        prefab.AddComponent<CircleCollider2D>().radius = 0.35f;
        if (type != BallType.STANDARD_BALL)
        {
            prefab.AddComponent<PhysicsAttachment>().attachmentPrefab = Get("Ball");
        }
    }

    static void Body(GameObject prefab)
    {
        prefab.AddComponent<Rigidbody2D>().isKinematic = true;
    }

    static void Box(GameObject prefab, float x, float y, float width, float height, bool trigger)
    {
        BoxCollider2D box = prefab.AddComponent<BoxCollider2D>();
        box.offset = new Vector2(x, y);
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
    }
}
