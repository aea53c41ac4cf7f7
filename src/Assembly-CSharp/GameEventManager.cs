/*
 * Gathers the game's UnityEvents as public fields for components to raise and listen to. Each
 * event field is created along with the object, so listeners can subscribe without null checks.
 * The argument types of each event come from the small event classes, such as a GameObject with a
 * Gesture for OnGestureComplete. Start and both collision handlers here are empty.
 */
using UnityEngine;

public class GameEventManager : MonoBehaviour
{
	private void Start()
	{
	}

	private void BallHoopCollision(Collision2D contact_result)
	{
	}

	private void BallBackboardCollision(Collision2D contact_result)
	{
	}

	public SIFCollisionEventManager collision_events;

	public SIFGameContext game_context;

	public IntEvent OnSetComplete = new IntEvent();

	public GameObjectEvent OnHoopLetgo = new GameObjectEvent();

	public GameObjectEvent OnHoopGrabbed = new GameObjectEvent();

	public GameObjectEvent OnObjectDestroyed = new GameObjectEvent();

	public GameObjectIntEvent OnFingerTouchedBall = new GameObjectIntEvent();

	public IntEvent OnFingerLifted = new IntEvent();

	public GameObjectEvent OnBallSpawned = new GameObjectEvent();

	public GameObjectEvent OnBallDestroyed = new GameObjectEvent();

	public GameObjectVector2Vector2Event OnBallLeftScreen = new GameObjectVector2Vector2Event();

	public Collider2DEvent OnBallHitScoreTrigger = new Collider2DEvent();

	public Collider2DEvent OnBallHitBottomsUpTrigger = new Collider2DEvent();

	public Collision2DEvent OnBallHitRim = new Collision2DEvent();

	public Collision2DEvent OnBallHitBackboard = new Collision2DEvent();

	public GameObjectGestureEvent OnGestureComplete = new GameObjectGestureEvent();

	public BoolEvent OnGamePaused = new BoolEvent();

	public GameObjectEvent OnPopupExpired = new GameObjectEvent();
}
