/*
 * Serializable progress for one scene: stars earned, started and completed flags, and best time.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SceneSavedData {
	public HashSet<string> starKeysAchieved = new HashSet<string>();
	public bool started;
	public bool completed;
	public float fastestTime;
}
