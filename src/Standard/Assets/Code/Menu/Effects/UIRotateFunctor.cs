/*
 * Spins this transform's local z angle by a whole turn per unit of t from its angle at start,
 * keeping x and y as they are.
 */
using UnityEngine;

public class UIRotateFunctor : UIBaseFunctor
{
    public float initial_z_angle;
    public float direction = 1;

    public override void DoInit()
    {
        initial_z_angle = transform.localRotation.eulerAngles.z;
    }

    public override void SetFunction(float t)
    {
        Vector3 eulerRotation = transform.localRotation.eulerAngles;

        // t × 2π × Rad2Deg is t × 360 degrees, so t 0.25 adds 90 with direction 1 and subtracts 90
        // with direction −1.
        eulerRotation.z = initial_z_angle + (t * Mathf.PI * 2f * Mathf.Rad2Deg * direction);

        transform.localRotation = Quaternion.Euler(eulerRotation);

    }
}
