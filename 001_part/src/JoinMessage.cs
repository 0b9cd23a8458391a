/*
 * Network message holding a player's prefab name, player name, hat and helicopter body IDs, and
 * blaster, rocket and bomb ID arrays.
 */
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class JoinMessage : MessageBase
{
    public string prefabName;
    public string playerName;
    public int hatID;
    public int helicopterBodyID;
    public int[] blasterIDs;
    public int[] rocketIDs;
    public int[] bombIDs;
}
