// Pages of ResultsScreen.hints: child 0 is the frame, children 1..HS_MAX-1 the general hints,
// child HS_MAX the "trick learned" page (ShowHintForIndex hides children 1..HS_MAX).
public enum HINT_SCREEN
{
	HS_MAX = 5,
	HS_TRICK_LEARNED = HS_MAX
}
