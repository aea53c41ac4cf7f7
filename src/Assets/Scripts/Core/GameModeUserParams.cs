// What the menu chose for the next game.
public class GameModeUserParams
{
    public GameMode game_mode = GameMode.PHASE_TIMER_MODE;
    public Gesture tutorial_trick = Gesture.INVALID_GESTURE;
    public PopupType level_title = PopupType.POPUPTYPE_LEVELTITLE;
}
