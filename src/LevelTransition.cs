// A way out of a level: the level it leads to and the piece placed between them (null for none).
public class LevelTransition {
	public string toLevel;
	public LevelElement levelElement;

	public LevelTransition(string toLevel, LevelElement levelElement) {
		this.toLevel = toLevel;
		this.levelElement = levelElement;
	}
}
