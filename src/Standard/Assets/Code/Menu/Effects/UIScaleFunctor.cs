/*
 * Scales this transform's local scale linearly from its value at start to final_scale.
 */
using UnityEngine;

public class UIScaleFunctor : UIBaseFunctor
{
    public Vector3 initial_scale;
    public Vector3 final_scale;

    public override void DoInit()
    {
        initial_scale = transform.localScale;
    }

    public override void SetFunction(float t)
    {
        // For example, initial 0.9, final 1.45 and t 0.5 give 1.175 on each axis.
        Vector3 scale = (initial_scale + t * (final_scale - initial_scale));
        transform.localScale = scale;
    }
}
