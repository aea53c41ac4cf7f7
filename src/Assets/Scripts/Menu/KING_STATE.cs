// Moods of the king on the results screen; each value is the index of its child of ResultsScreen.king_image.
public enum KING_STATE
{
	KING_STATE_NONE = -1,
	KING_STATE_POOR,
	KING_STATE_OKAY,
	KING_STATE_GOOD,
	KING_STATE_TUT1
}
