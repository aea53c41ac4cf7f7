public enum MASCOT_STATE
{
    INACTIVE,
    INTRO,
    ACTIVE,
    OUTRO
}
