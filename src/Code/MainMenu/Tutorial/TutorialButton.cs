public enum TutorialButton
{
	TUT_BTN_REPLAY,
	TUT_BTN_QUIT,
	TUT_BTN_SKIP
}
