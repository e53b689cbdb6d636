// Quality levels as set up in the engine's quality settings, lowest first.
public enum GameQualityLevel {
	IPhone3 = 0
}
