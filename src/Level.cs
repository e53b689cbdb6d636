/*
 * Describes one stretch of the course as lists of LevelElement prefabs plus the transitions out of
 * it. Each Add method prefixes the given name with its category's folder and loads it at once, so
 * AddObstacle("X", 2) loads "LevelElements/Obstacles/X", pooled under the name "X". AddBackground
 * and AddObstacle also set the matching has flag.
 */
using System.Collections.Generic;

// One stretch of the course (Ministry, Street, Park...): its elements and where it can lead.
public class Level {
	/// <summary>
	/// Folder prefixes under Resources; LevelElement keeps only the text after the last slash as
	/// its pool name.
	/// </summary>
	private const string FloorsPath = "LevelElements/Floors/";
	private const string BackgroundsPath = "LevelElements/Backgrounds/";
	private const string ObstaclesPath = "LevelElements/Obstacles/";
	private const string TransitionsPath = "LevelElements/Transitions/";

	public string title;
	public float length;
	// Gap group of the first background after a level change; -1 for no gap.
	public int startGapGroup;
	// How many times the level may be entered; 0 = no limit.
	public int useLimit;
	public int uses = 0;

	public List<LevelElement> floors = new List<LevelElement>();
	public List<LevelElement> backgrounds = new List<LevelElement>();
	public List<LevelElement> props = new List<LevelElement>();
	public List<LevelElement> obstacles = new List<LevelElement>();
	public List<LevelElement> foregrounds = new List<LevelElement>();
	public List<LevelTransition> transitions = new List<LevelTransition>();

	public bool hasObstacles = false;
	public bool hasBackgrounds = false;
	public bool hasProps = false;
	public bool hasForegrounds = false;

	public Level(string title, float length, int startGapGroup = -1, int useLimit = 0) {
		this.title = title;
		this.length = length;
		this.startGapGroup = startGapGroup;
		this.useLimit = useLimit;
	}

	public void AddFloor(string name) {
		floors.Add(new LevelElement(FloorsPath + name));
	}

	/// <summary>
	/// randGapX is set after construction because the LevelElement constructor takes only frequency
	/// and shadow.
	/// </summary>
	public void AddBackground(string name, float randGapX = 0) {
		LevelElement element = new LevelElement(BackgroundsPath + name);
		element.randGapX = randGapX;
		backgrounds.Add(element);
		hasBackgrounds = true;
	}

	public void AddObstacle(string name, float frequency, float shadow = 0) {
		obstacles.Add(new LevelElement(ObstaclesPath + name, frequency, shadow));
		hasObstacles = true;
	}

	/// <summary>
	/// A null elementName records a transition with no piece between the two levels.
	/// </summary>
	public void AddTransition(string toLevel, string elementName) {
		LevelElement element = null;
		if (elementName != null) {
			element = new LevelElement(TransitionsPath + elementName);
		}
		transitions.Add(new LevelTransition(toLevel, element));
	}
}
