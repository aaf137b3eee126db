/*
 * Keeps each level's star count in PlayerPrefs under "stars" plus the level number, saving at
 * once; a level never set reads 0.
 */
using UnityEngine;

public sealed class LevelProgress
{
	private LevelProgress ()
	{
		
	}

	private static readonly LevelProgress instance = new LevelProgress();

	public static LevelProgress Instance
	{
		get 
		{
			return instance;
		}
	}

	public void SetStarsForLevel(int level, int stars)
	{
		PlayerPrefs.SetInt("stars" + level, stars);
		PlayerPrefs.Save();
	}

	public int GetStarsForLevel(int level)
	{
		return PlayerPrefs.GetInt("stars" + level, 0);
	}
}
