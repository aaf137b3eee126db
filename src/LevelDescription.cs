using System.Collections.Generic;

/// <summary>
/// Model that describes a level, as LevelManager gives it.
/// </summary>
public class LevelDescription {
	public int level;
	public float time;
	public int numDroplets;
	public int numShapes;
	public int numSolutions;
	public List<string> shapeGroups;
	public List<string> drops;
	public List<float> rotations;
}
