/*
 * Marks a scenery tank; its Start and Update run no code.
 */
using UnityEngine;

public class VulcantSceneryTank : MonoBehaviour {

	//Runtime methods
	private void Start()
	{
	}
	
	private void Update()
	{
	}
}
