public enum GlobalParticleSystemType
{
	CoinBallTrail,
	ComboTrail
}
