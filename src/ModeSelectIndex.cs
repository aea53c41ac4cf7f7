public enum ModeSelectIndex
{
    Survival,
    SuddenDeathEasy
}
