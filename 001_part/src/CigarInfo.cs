/*
 * Serializable cigar entry that GameManagement.GetCigarInfo matches on cigarID.
 */
using System;
using UnityEngine;

[Serializable]
public class CigarInfo {
	public int cigarID;
	public bool isUnlockedAtBeginning;
	public string cigarName;
	public GameObject prefab;
}
