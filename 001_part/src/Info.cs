using System;
using UnityEngine;

/// <summary>
/// Base of the catalogue entries (ships, hats, blasters, rockets, bombs) that GameManagement holds
/// and the setup screen browses by order.
/// </summary>
[Serializable]
public class Info {
	public int id;
	public string name;
	public int order;
	public string description;
	public bool isUnlockedAtBeginning;

	public string titleLabel0;
	public int titleValue0;
	public string titleLabel1;
	public int titleValue1;
	public string titleLabel2;
	public int titleValue2;

	public Sprite icon;
	// Shown on the post-mission screen when the item is unlocked
	public GameObject previewPrefab;
	// Items that are only found, not bought, say how to get them
	public string specialHowToGetMessage;
}
