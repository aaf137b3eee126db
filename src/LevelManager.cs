/*
 * Turns a fixed table of space-separated level lines into LevelDescription objects on request.
 * GetLevel splits line n−1 into eight fields, then splits the last three by commas into lists; the
 * time and the rotations parse with the invariant culture, the counts with the current one. The
 * singleton keeps no state but the table, so every call builds a new object. NumberOfLevels is the
 * table length, the upper bound that callers such as Play's story command check against.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Sealed with a private constructor, so the static instance below is the only one.
/// </summary>
public sealed class LevelManager
{
	// One level a line: level, seconds, droplets, hidden shapes, choices, shape groups, drops, and the
	// rotation of each hidden shape (0 = still, + turns clockwise). Difficulty grows with the level.
	private static readonly string[] levels = {
		"1 30 60 1 2 circles circle 0",
		"2 30 59 1 2 rects circle 0",
		"3 29 59 1 2 circles circle 0",
		"4 29 58 1 2 rects circle 0",
		"5 29 57 1 2 circles circle 0",
		"6 29 57 1 2 rects circle 0",
		"7 28 56 1 2 circles circle 1",
		"8 28 56 1 2 rects circle -1",
		"9 28 55 1 2 circles circle,square 1",
		"10 28 54 1 2 rects circle,square -1",
		"11 27 54 1 3 circles circle,square 1",
		"12 27 53 1 3 rects circle,square -1",
		"13 27 52 1 3 circles circle,square 1",
		"14 27 52 1 3 rects circle,square -1",
		"15 26 51 1 3 circles circle,square 1",
		"16 26 50 1 3 rects circle,square -1",
		"17 26 50 1 3 crosses circle,rounded,square 1",
		"18 26 49 1 3 cross_angled circle,rounded,square -1",
		"19 25 49 1 3 crosses circle,rounded,square 1",
		"20 25 48 1 3 cross_angled circle,rounded,square -1",
		"21 25 47 2 3 crosses circle,rounded,square 1,-1",
		"22 25 47 1 3 cross_angled circle,rounded,square -2",
		"23 24 46 1 3 crosses circle,rounded,square 2",
		"24 24 45 2 3 cross_angled circle,rounded,square -2,2",
		"25 24 45 1 3 crosses circle,rounded,square 2",
		"26 24 44 1 3 cross_angled circle,rounded,square -2",
		"27 23 43 2 3 crosses circle,rounded,square 2,-2",
		"28 23 43 1 3 cross_angled circle,rounded,square -2",
		"29 23 42 1 3 crosses circle,rounded,square 2",
		"30 23 42 2 3 cross_angled circle,rounded,square -2,2",
		"31 22 41 1 4 crosses circle,rounded,square 2",
		"32 22 40 1 4 cross_angled circle,rounded,square -2",
		"33 22 40 2 4 crosses,cross_angled poly,rounded,triangle 2,-2",
		"34 22 39 1 4 circles,crosses poly,rounded,triangle -2",
		"35 21 38 1 4 rects,cross_angled poly,rounded,triangle 2",
		"36 21 38 2 4 circles,rects poly,rounded,triangle -3,3",
		"37 21 37 1 4 crosses,cross_angled poly,rounded,triangle 3",
		"38 21 37 1 4 circles,crosses poly,rounded,triangle -3",
		"39 20 36 2 4 rects,cross_angled poly,rounded,triangle 3,-3",
		"40 20 35 1 4 circles,rects poly,rounded,triangle -3",
		"41 20 35 1 4 crosses,cross_angled poly,rounded,triangle 3",
		"42 20 34 2 4 circles,crosses poly,rounded,triangle -3,3",
		"43 19 33 1 4 rects,cross_angled poly,rounded,triangle 3",
		"44 19 33 1 4 circles,rects poly,rounded,triangle -3",
		"45 19 32 2 4 crosses,cross_angled poly,rounded,triangle 3,-3",
		"46 19 31 2 4 circles,crosses poly,rounded,triangle -3,3",
		"47 18 31 2 4 rects,cross_angled poly,rounded,triangle 3,-3",
		"48 18 30 2 4 circles,rects poly,rounded,triangle -3,3",
		"49 18 30 2 4 crosses,cross_angled,rects circle,poly,rounded,square,triangle 3,-3",
		"50 18 29 2 4 circles,cross_angled,rects circle,poly,rounded,square,triangle -4,4",
		"51 17 28 2 4 circles,crosses,cross_angled circle,poly,rounded,square,triangle 4,-4",
		"52 17 28 2 4 circles,crosses,rects circle,poly,rounded,square,triangle -4,4",
		"53 17 27 2 4 crosses,cross_angled,rects circle,poly,rounded,square,triangle 4,-4",
		"54 17 26 2 4 circles,cross_angled,rects circle,poly,rounded,square,triangle -4,4",
		"55 16 26 2 4 circles,crosses,cross_angled circle,poly,rounded,square,triangle 4,-4",
		"56 16 25 2 4 circles,crosses,rects circle,poly,rounded,square,triangle -4,4",
		"57 16 24 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle 4,-4",
		"58 16 24 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle -4,4",
		"59 15 23 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle 4,-4",
		"60 15 23 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle -4,4",
		"61 15 22 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle 4,-4",
		"62 15 21 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle -4,4",
		"63 14 21 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle 4,-4",
		"64 14 20 2 4 circles,crosses,cross_angled,rects circle,poly,rounded,square,triangle -5,5",
	};

	private LevelManager ()
	{
		
	}

	/// <summary>
	/// Made by the static initializer, before Instance is first read.
	/// </summary>
	private static readonly LevelManager instance = new LevelManager();

	public static LevelManager Instance
	{
		get 
		{
			return instance;
		}
	}

	public int NumberOfLevels
	{
		get
		{
			// 64 with the table as it stands, which SocialManager's four chapters of 16 cover
			// exactly.
			return levels.Length;
		}
	}

	/// <summary>
	/// A fresh description each call, for n from 1 to NumberOfLevels, so callers may change it.
	/// </summary>
	public LevelDescription GetLevel(int n)
	{
		// Level n is index n−1, so n of 0 or above NumberOfLevels throws IndexOutOfRangeException;
		// a line with fewer than eight fields would throw the same way below.
		var fields = levels[n - 1].Split(' ');

		var level = new LevelDescription();
		// Read from the line, not from n; the table keeps the two equal.
		level.level = int.Parse(fields[0]);
		level.time = float.Parse(fields[1], CultureInfo.InvariantCulture);
		level.numDroplets = int.Parse(fields[2]);
		level.numShapes = int.Parse(fields[3]);
		level.numSolutions = int.Parse(fields[4]);
		// GetLevel(21) reads 21 25 47 2 3 crosses circle,rounded,square 1,-1: time 25, 47
		// droplets, 2 hidden shapes, 3 choices, groups [crosses], drops [circle, rounded, square],
		// rotations [1, -1].
		level.shapeGroups = new List<string>(fields[5].Split(','));
		level.drops = new List<string>(fields[6].Split(','));
		// In every line of the table the number of rotations equals the number of hidden shapes,
		// one rotation per shape.
		level.rotations = new List<float>(Array.ConvertAll(fields[7].Split(','), r => float.Parse(r, CultureInfo.InvariantCulture)));
		return level;
	}
}
