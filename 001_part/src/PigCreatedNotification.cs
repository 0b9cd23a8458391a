/*
 * Passes a pig-created event to the pig count of the VulcantLevel2Management singleton.
 */
using UnityEngine;

public class PigCreatedNotification : MonoBehaviour {

	//Public methods
	public void OnPigCreated()
	{
		VulcantLevel2Management.GetInstance().OnPigMade();
	}
}
