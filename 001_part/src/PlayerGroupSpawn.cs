using System;

/// <summary>
/// The spawn points a team uses for one checkpoint; Team.checkpointNumberToSpawnGroup holds one
/// group per checkpoint.
/// </summary>
[Serializable]
public class PlayerGroupSpawn {
	public Spawn[] playerSpawns;
}
