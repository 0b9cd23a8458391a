/*
 * Serializable rocket entry that GameManagement.GetRocketInfo returns when its inherited id
 * matches. The defaults give 333 energy usage, detonation on collision, a timeToLive of 4 and 1
 * hp.
 */
using System;
using UnityEngine;

[Serializable]
public class RocketInfo : Info {
	public int rocketEnergyUsage = 333;
	public bool blowUpOnCollision = true;
	public bool collidesWithCreator = true;
	public float speed;
	public float timeToLive = 4;
	public int hp = 1;


	public GameObject prefab;
	public Rocket.BodyType rocketBodyType;
	public float reloadTime;
	public float damage;
	public float impact;
	public float radius;
	public float causesDazeTime;
	public float collidesWithCreatorOnlyAfterTime;
}
