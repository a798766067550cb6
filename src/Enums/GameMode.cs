public enum GameMode {
	Champion, Endless, Party, Trial
}
