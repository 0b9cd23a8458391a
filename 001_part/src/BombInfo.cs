/*
 * Serializable bomb entry, looked up by its inherited id in GameManagement.GetBombInfo.
 */
using System;
using UnityEngine;

[Serializable]
public class BombInfo : Info {
	public GameObject prefab;
	public int bombEnergyUsage = 333;
	public Bomb.BodyType bombBodyType;
	public float reloadTime;
	public float damage;
	public float impact;
	public float radius;
}
