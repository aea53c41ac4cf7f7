// Player ranks, one per row of Resources/definitions/player_rank.
public enum Rank
{
    ROOKIE,
    BENCHWARMER,
    STARTER,
    PLAYMAKER,
    SHOWBOAT,
    HIGH_FLYER,
    SLAMMER,
    RIM_RATTLER,
    ALL_STAR,
    SKYWALKER,
    HOTSHOT,
    SUPERSTAR,
    LEGEND,
    KING,
    NUM_RANKS,

    SURVIVAL = STARTER,         // unlocks the Arcade (survival) mode
    SUDDEN_DEATH = SHOWBOAT     // unlocks Sudden Death
}
