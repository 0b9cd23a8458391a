/*
 * Serializable record of a name, scene name and scene version, player limit and count, and a
 * version that defaults to 1.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MultiplayerDiscoveryBroadcastMessage : System.Object
{
    public string name;
    public string sceneName;
    public int sceneVersion;
    public int maxPlayers;
    public int numPlayers;
    public int version = 1;
}
