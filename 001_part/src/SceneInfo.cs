/*
 * Serializable scene descriptors: each SceneInfo pairs a Unity scene name with backend, team-size,
 * goal, star and unlock data. GameManagement.SceneNameToSceneInfo returns the first entry matching
 * a scene name, checking the multiplayer list before the singleplayer list.
 */
using System;
using UnityEngine;

[Serializable]
public class StarInfo {
	public string key;
	public string description;
}

[Serializable]
public class SceneInfo {
	public string sceneName; // this is the unity scene name
	public int sceneVersion;
	public string gameType; // this is the backend's name for the scene.
	public int maxGreenPlayers;
	public int maxRedPlayers;
	public MatchType matchType;
	public string goalDescription;
	public StarInfo[] stars;
	[Tooltip("Level order in planet")]
	public string planetName;
	public int levelInPlanet;
	public string scriptResourceName;
	public bool isPlayable = true;
	public bool includeInTimings;
	public bool isBossScene;
	public int[] unlockShipIDsOnCompletion;
	public int[] unlockBlasterIDsOnCompletion;
	public int[] unlockRocketIDsOnCompletion;
	public int[] unlockBombIDsOnCompletion;
}
