/*
 * Serializable blaster entry, found by its inherited id through GameManagement.GetBlasterInfo,
 * with prefab, energy usage and firing values.
 */
using System;
using UnityEngine;

[Serializable]
public class BlasterInfo : Info {
	public GameObject prefab;
	public int blasterEnergyUsage = 10;
	public F3DProjectile.BodyType projectileBodyType;
	public float reloadTime;
	public float damage;
	public float impact;
	public float spreadAmount;
	public bool shootsOnRelease;
	public bool showLaser;
}
