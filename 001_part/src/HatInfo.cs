using UnityEngine;
using System;

[Serializable]
public class HatInfo : Info {
	public GameObject prefab;
	public string iapStoreName; // for IAP-purchasable hats - must match corresponding ProductCatalog.json entry
	/// <summary>
	/// A nonzero value is matched against CigarInfo.cigarID.
	/// </summary>
	public int cigarID; // 0 value indicates no cigar is attached to this hat
	public bool isCommon;
}
