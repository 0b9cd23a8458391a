/*
 * Serializable ship entry that GameManagement.GetShipInfo returns for a matching id, with -1
 * giving null. The defaults give 1000 energy and one slot per weapon type, and 250 maxHP.
 */
using System;

[Serializable]
public class ShipInfo : Info {
	public bool isVisibleAtBeginning;
	public HelicopterController controllerPrefab;
	public HelicopterBody bodyPrefab;
	public bool allowedInCampaign = true;
	public bool allowedInMultiplayer = true;
	public int maxBlasterEnergy = 1000;
	public int maxRocketEnergy = 1000;
	public int maxBombEnergy = 1000;
	public int numberOfBlasterSlots = 1;
	public int numberOfRocketSlots = 1;
	public int numberOfBombSlots = 1;
	public float shakeReduction = 50;
	public int maxHP = 250;
}
