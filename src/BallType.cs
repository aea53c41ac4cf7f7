/// <summary>
/// Ball kinds, with NUM_BALLS last so it equals the number of kinds.
/// </summary>
public enum BallType
{
    STANDARD_BALL,
    BAD_BALL,
    BRONZE_BALL,
    SILVER_BALL,
    GOLD_BALL,
    NUM_BALLS
}
