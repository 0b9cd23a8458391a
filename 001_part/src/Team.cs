/*
 * Holds one team's spawn groups per checkpoint, its current checkpoint and its players keyed by a
 * long id, and picks a spawn point from the active checkpoint's group.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

[Serializable]
public class Team
{
	public int teamID;
	public BaseControl baseControl;
	public PlayerGroupSpawn[]	checkpointNumberToSpawnGroup;
	public int currentCheckpoint;
	public int maxTeamSize = 1;
	[HideInInspector]
	public Dictionary<long, HelicopterController> playerIdToPlayers = new Dictionary<long, HelicopterController>();
	
	public Team()
	{
		
	}

	public Spawn GetARandomSpawn()
	{
		// Out-of-range checkpoints return null rather than throwing.
		if(currentCheckpoint < 0 || currentCheckpoint >= checkpointNumberToSpawnGroup.Length)
		{
			return null;
		}
		PlayerGroupSpawn group = checkpointNumberToSpawnGroup[ currentCheckpoint ];
		return group.playerSpawns[ UnityEngine.Random.Range(0, group.playerSpawns.Length) ];
	}
}
