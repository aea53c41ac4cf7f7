/*
 * Moves this transform from its position at start toward final_position, in local or world space
 * according to useLocal.
 */
using UnityEngine;

public class UIPositionFunctor : UIBaseFunctor
{
    public Vector3 initial_position;
    public Vector3 final_position;
    public bool useLocal;

    public override void DoInit()
    {
        if(useLocal)
        {
            initial_position = transform.localPosition;
        }
        else
        {
            initial_position = transform.position;
        }
    }

    public override void SetFunction(float t)
    {
        // Sin(t / (2/π)) is sin(tπ/2), an ease-out curve: t 0.5 covers about 0.707 of the distance
        // and t 1 covers all of it.
        Vector3 dp = initial_position + (Mathf.Sin(t / (2 / Mathf.PI)) * (final_position - initial_position));

        if(useLocal)
        {
            transform.localPosition = dp;
        }
        else
        {
            transform.position = dp;
        }
    }
}
