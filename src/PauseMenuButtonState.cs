public enum PauseMenuButtonState
{
    BtnOff = 0,
    BtnOn = 1
}
