/*
 * Lets one touch drag a hinged hoop up and down, and copies the hoop and beam physics rotations
 * onto visual transforms. Init builds two limited, motorized hinges (hoop to backboard, backboard
 * to bolt) and caches the bodies and nodes, so it must run before the update methods use them. On
 * each physics step, a touch within grab_radius grabs the hoop, and while it is grabbed a vertical
 * force pulls it toward the touch. Lifting the finger or moving past let_go_radius releases it.
 * The hoop_grabbed flag is shared by FixedUpdate, Grab and LetGo, so the grab and release events
 * fire only when the state changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoopInputBehaviour : MonoBehaviour
{
    public float beam_lower_limit;

    public float hoop_lower_limit;

    public Rigidbody2D hoop_body;

    public Rigidbody2D beam_body;

    public HingeJoint2D beam_joint;

    public HingeJoint2D hoop_joint;

    public Transform hoop_node;

    public Transform beam_node;

    bool hoop_grabbed;

    /// <summary>
    /// Force per world unit of vertical gap between the touch and the hoop's centre of mass.
    /// </summary>
    public float drag_force = 2000;

    public float let_go_force = 100;

    /// <summary>
    /// A smaller grab radius than let-go radius gives hysteresis: the touch must start within 1
    /// unit but may drift to 2 before release.
    /// </summary>
    public float grab_radius = 1.0f;

    public float let_go_radius = 2.0f;

    public float beam_upper_limit = 6.8f;

    /// <summary>
    /// Negative speed drives the joint toward decreasing angles, in degrees per second, with torque
    /// capped by beam_torque.
    /// </summary>
    public float beam_motor_speed = -229;

    public float beam_torque = 5500;

    public float hoop_upper_limit = 5.72f;

    public float hoop_motor_speed = -229;

    public float hoop_torque = 600;


    void FixedUpdate()
    {
        // LetGo is a no-op when nothing is grabbed, so calling it on every touch-free step is
        // harmless.
        if(KrInput.touchCount < 1)
        {
            LetGo();
            return;
        }

        Vector2 world_touch_point = SIFGameWorld.instance.GetTouchPositionBox2D(0);

        // The grab check runs before the drag check, so a fresh grab is pulled in the same step.
        if(hoop_grabbed == false && PointInsideTouchRadius(hoop_body, world_touch_point, grab_radius))
        {
            Grab();
        }

        if(hoop_grabbed == true && PointInsideTouchRadius(hoop_body, world_touch_point, let_go_radius))
        {
            Vector2 dir_to_point = world_touch_point - hoop_body.worldCenterOfMass;

            // Only the vertical offset is used; for example, a touch 0.5 above the centre with
            // drag_force 2000 gives a 1000 upward force, and a touch below gives a downward one.
            Vector2 touch_force = new Vector2(0, dir_to_point.y * this.drag_force);

            hoop_body.AddForceAtPosition(touch_force, hoop_body.worldCenterOfMass);
        }
        else
        {
            // This branch also runs when the hoop is not grabbed, where LetGo does nothing.
            LetGo();
        }
    }


    void LateUpdate()
    {
        float hoop_angle = hoop_body.rotation;
        float beam_angle = beam_body.rotation;

        if(hoop_node == null || beam_node == null)
        {
            return;
        }

        if(this.hoop_node)
        {
            // Body angles are in degrees and are negated before being applied; a body at 30
            // degrees gives a node rotation of -30 about z.
            Quaternion hr = Quaternion.AngleAxis(-hoop_angle, Vector3.forward);
            Quaternion br = Quaternion.AngleAxis(-beam_angle, Vector3.forward);

            this.hoop_node.localRotation = hr;
            this.beam_node.localRotation = br;
        }
    }


    Vector2 GetWorldTouchPoint()
    {
        Touch touch = KrInput.GetTouch(0);

        Vector3 world_touch_point = SIFGameWorld.instance.ScreenToWorldPosition(touch.position.x, touch.position.y, 0);
    
        return new Vector2(world_touch_point.x, world_touch_point.y);
    }


    bool PointInsideBody(Rigidbody2D body, Vector2 world_point)
    {
        return false;
    }


    bool PointInsideTouchRadius(Rigidbody2D body, Vector2 world_point, float radius)
    {
        // A missing body counts as outside every radius.
        if(body == null)
        {
            return false;
        }

        // Distance is measured from the centre of mass, not from the body's shape, so the grab
        // area is a circle.
        float dist = (world_point - body.worldCenterOfMass).magnitude;

        return dist < radius;
    }

    void LetGo()
    {
        if(this.hoop_grabbed == true)
        {
            this.hoop_grabbed = false;

            // The extra upward force is added once, on the grabbed-to-released transition, and
            // acts for a single physics step.
            this.hoop_body.AddForceAtPosition(new Vector2(0, this.let_go_force), hoop_body.worldCenterOfMass);

            SIFGameWorld.instance.GetGameEvents().OnHoopLetgo.Invoke(gameObject);
        }
    }

    void Grab()
    {
        if(this.hoop_grabbed == false)
        {
            this.hoop_grabbed = true;

            SIFGameWorld.instance.GetGameEvents().OnHoopGrabbed.Invoke(gameObject);
        }
    }

    public void Init(GameObject hoop, GameObject backboard, GameObject bolt)
    {
        // The hoop's world offset from the backboard becomes the backboard-side anchor, which
        // places the pivot at the hoop's origin.
        Vector3 diff = hoop.transform.position - backboard.transform.position;

        this.hoop_joint = CreateHingeJoint(hoop, backboard, Vector3.zero, diff, this.hoop_lower_limit, this.hoop_upper_limit, this.hoop_motor_speed, this.hoop_torque);

        this.beam_joint = CreateHingeJoint(backboard, bolt, Vector3.zero, Vector3.zero, this.beam_lower_limit, this.beam_upper_limit, this.beam_motor_speed, this.beam_torque); 


        this.hoop_body = hoop.GetComponent<Rigidbody2D>();
        this.beam_body = backboard.GetComponent<Rigidbody2D>();

        // Find returns null for a missing path, which LateUpdate checks before rotating the nodes.
        this.hoop_node = this.transform.Find("backboard_mover/beam_backboard/frame/hoop_mover");
        this.beam_node = this.transform.Find("backboard_mover/beam_backboard");
    }

    HingeJoint2D CreateHingeJoint(GameObject obj1, GameObject obj2, Vector3 local_anchor_1, Vector3 local_anchor_2, float lower_angle, float upper_angle, float motor_speed, float max_torque)
    {
        // The joint lives on obj1 and connects to obj2's body, which must already have a
        // Rigidbody2D.
        HingeJoint2D joint = obj1.AddComponent<HingeJoint2D>();

        joint.connectedBody =  obj2.GetComponent<Rigidbody2D>();
        joint.enableCollision = false;

        joint.anchor = new Vector2(local_anchor_1.x, local_anchor_1.y);
        joint.connectedAnchor = new Vector2(local_anchor_2.x, local_anchor_2.y);

        JointAngleLimits2D my_limits = new JointAngleLimits2D();
        my_limits.max = upper_angle; my_limits.min = lower_angle;
        joint.limits = my_limits;

        JointMotor2D my_motor = new JointMotor2D();
        my_motor.maxMotorTorque = max_torque; my_motor.motorSpeed = motor_speed;
        joint.motor = my_motor;

        joint.useLimits = true;
        joint.useMotor = true;

        return joint;
    }
}
