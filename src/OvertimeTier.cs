public enum OvertimeTier
{
    NONE = -1,
    BRONZE,
    SILVER,
    GOLD
}
