/*
 * Wraps Unity's Social API: each public call reports a score or a progress percentage under a
 * fixed leaderboard or achievement id, and every report's result goes to Reported, which logs only
 * failures. An achievement is unlocked by reporting 100 percent. Time played is a running total
 * kept in PlayerPrefs, so the leaderboard gets the sum rather than one session. Chapter progress
 * reads star counts from LevelProgress.
 */
using UnityEngine;

/// <summary>
/// Reports scores and achievements to the platform's game service.
/// </summary>
public sealed class SocialManager
{
	private const string LeaderboardHighscore = "leaderboard_time_trial";
	private const string LeaderboardTimePlayed = "leaderboard_time_played";

	private const string AchievementUnder5Seconds = "achievement_beat_level_in_under_5_seconds";
	private const string AchievementWithoutDrops = "achievement_beat_level_without_using_drops";
	private const string Achievement10InARow = "achievement_beat_10_levels_in_a_row";
	private const string Achievement20InARow = "achievement_beat_20_levels_in_a_row";
	private const string AchievementTimeTrial10 = "achievement_time_trial_level_10";
	private const string AchievementTimeTrial20 = "achievement_time_trial_level_20";
	private const string AchievementTimeTrial30 = "achievement_time_trial_level_30";
	private const string AchievementTimeTrial40 = "achievement_time_trial_level_40";

	/// <summary>
	/// Four chapters of 16 cover levels 1 to 64.
	/// </summary>
	private const int LevelsPerChapter = 16;
	private static readonly string[] AchievementChapters = {
		"achievement_chapter_1", "achievement_chapter_2", "achievement_chapter_3", "achievement_chapter_4"
	};

	private SocialManager ()
	{
		
	}

	private static readonly SocialManager instance = new SocialManager();

	public static SocialManager Instance
	{
		get 
		{
			return instance;
		}
	}

	public void PostHighscore(int score)
	{
		Social.ReportScore(score, LeaderboardHighscore, Reported);
	}

	/// <summary>
	/// Adds the seconds to the total kept in PlayerPrefs and reports the total.
	/// </summary>
	public void PostTimePlayed(int seconds)
	{
		// With 120 stored and seconds 30, this saves 150 and reports 150.
		int total = PlayerPrefs.GetInt("timePlayed", 0) + seconds;
		PlayerPrefs.SetInt("timePlayed", total);
		PlayerPrefs.Save();
		Social.ReportScore(total, LeaderboardTimePlayed, Reported);
	}

	public void BeatLevelInUnder5Seconds() { Unlock(AchievementUnder5Seconds); }
	public void BeatLevelWithoutUsingDrops() { Unlock(AchievementWithoutDrops); }
	public void Beat10LevelsInARow() { Unlock(Achievement10InARow); }
	public void Beat20LevelsInARow() { Unlock(Achievement20InARow); }
	public void GetToLevel10inTimeTrial() { Unlock(AchievementTimeTrial10); }
	public void GetToLevel20inTimeTrial() { Unlock(AchievementTimeTrial20); }
	public void GetToLevel30inTimeTrial() { Unlock(AchievementTimeTrial30); }
	public void GetToLevel40inTimeTrial() { Unlock(AchievementTimeTrial40); }

	/// <summary>
	/// Reports, for each chapter of 16 levels, the percentage of its levels that have stars.
	/// </summary>
	public void UpdateChapterProgress()
	{
		for (int chapter = 0; chapter < AchievementChapters.Length; chapter++) {
			int withStars = 0;
			// Chapter index 1 covers levels 17 to 32.
			for (int level = chapter * LevelsPerChapter + 1; level <= (chapter + 1) * LevelsPerChapter; level++) {
				if (LevelProgress.Instance.GetStarsForLevel(level) > 0) {
					withStars++;
				}
			}
			// Double division: 12 of 16 levels with stars reports 75.0.
			Social.ReportProgress(AchievementChapters[chapter], withStars * 100.0 / LevelsPerChapter, Reported);
		}
	}

	private void Unlock(string achievement)
	{
		Social.ReportProgress(achievement, 100.0, Reported);
	}

	private void Reported(bool success)
	{
		if (!success) {
			Debug.Log("The game service refused a report.");
		}
	}
}
