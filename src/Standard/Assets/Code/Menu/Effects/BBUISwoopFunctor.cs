using UnityEngine;

// Moves along a curve from the start through offset_position to final_position (a score flying to the HUD).
public class BBUISwoopFunctor : UIBaseFunctor
{
    public Vector3 initial_position;
    public Vector3 offset_position;
    public Vector3 final_position;

    public override void DoInit()
    {
        initial_position = transform.position;
    }

    public override void SetFunction(float t)
    {
        Vector3 a = initial_position + (offset_position - initial_position) * t;
        Vector3 b = offset_position + (final_position - offset_position) * t;
        transform.position = a + (b - a) * t;
    }
}
