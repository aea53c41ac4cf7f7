public enum ModeHighScore
{
    TimeTrial,
    Survival,
    SuddenDeath,

    HIGHSCORE_CLASSIC = TimeTrial
}
