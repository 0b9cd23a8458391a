/*
 * Keeps two lists of discovered match hosts, one for LAN and one for internet, and renders them as
 * header and item prefabs under Viewport/Content. Discovery code feeds hosts in through
 * AddHostListItem and AddInternetHostListItem, which either update an entry with the same address
 * and port or append a new one stamped with the current game time. Every timeBetweenPurges
 * seconds, Update drops entries not refreshed within hostTimeoutTime and rebuilds the view if any
 * went away. Adding does not redraw, so the caller has to call Flush itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Networking.Match;

public class HostListController : MonoBehaviour
{
	#region Private
	class LANHost {
		public string hostName;
		public string sceneName;
		public int sceneVersion;
		public string hostAddress;
		public int hostPort;
		public int numPlayers;
		public int maxPlayers;

		/// <summary>
		/// Game time of the last report for this host; the purge compares its age against
		/// hostTimeoutTime.
		/// </summary>
		public float lastTimeUpdated;

	}
	class InternetHost {
		public string hostName;
		public string sceneName;
		public int sceneVersion;
		public string hostAddress;
		public int hostPort;
		public int numPlayers;
		public int maxPlayers;

		public float lastTimeUpdated;
		/// <summary>
		/// Passed on to the HostListItem built from this entry.
		/// </summary>
		public MatchInfoSnapshot matchInfoSnapshot;

	}

	GameObject contentPanel;
	LinkedList<InternetHost> internetHosts = new LinkedList<InternetHost>();
	LinkedList<LANHost> localHosts = new LinkedList<LANHost>();

	#endregion

	#region Public
	public GameObject hostListItemPrefab;
	public GameObject hostListHeaderPrefab;
	public GameObject textSearching;

	public string localMatchesText = "LOCAL MATCHES";
	public string internetMatchesText = "INTERNET MATCHES";
	/// <summary>
	/// Seconds between purge passes in Update; hostTimeoutTime is how long a host may go unreported
	/// before a purge removes it.
	/// </summary>
	public float timeBetweenPurges = 2.5f;
	public float hostTimeoutTime = 10f;


	#endregion

	void Awake ()
	{
		// Looks up the child path by name, so the object must have a Viewport child holding a
		// Content child.
		contentPanel = transform.Find ("Viewport").Find ("Content").gameObject;
	}

	// Use this for initialization
	void Start ()
	{
		// Clears any children already under Content, then empties the model; Flush with both lists
		// empty shows the searching text.
		DestroyChildren (contentPanel.transform);
		ClearAll ();
		Flush ();
	}

	private float lastPurgeTime;

	// Update is called once per frame
	void Update ()
	{
		// Example with the defaults: a host last reported at t=20 is older than 10 seconds at the
		// first purge after t=30, so it is dropped and the list is rebuilt that frame.
		if (Time.time - lastPurgeTime > timeBetweenPurges) {
			lastPurgeTime = Time.time;
			bool purgedLAN = PurgeOldLANHosts ();
			bool purgedInternet = PurgeOldInternetHosts ();
			if (purgedLAN || purgedInternet) {
				Flush ();
			}
		}
	}

	void AddHeader(string titleText) {
		GameObject hostListHeader = GameObject.Instantiate (hostListHeaderPrefab);
		HostListHeader item = hostListHeader.GetComponent<HostListHeader>();
		item.Init (titleText);
		// Passing false keeps the prefab's local position and rotation under the new parent, and
		// the scale is then set back to one.
		hostListHeader.transform.SetParent (contentPanel.transform, false);
		hostListHeader.transform.localScale = Vector3.one;
	}

	void AddLANHost(LANHost host) {
		GameObject hostListItem = GameObject.Instantiate (hostListItemPrefab);
		HostListItem item = hostListItem.GetComponent<HostListItem>();
		SceneInfo sceneInfo = GameManagement.GetInstance ().SceneNameToSceneInfo (host.sceneName);
		item.Init (HostListItem.HostType.LAN, host.hostName, host.sceneName, host.sceneVersion, host.hostAddress, host.hostPort, host.numPlayers, host.maxPlayers);
		hostListItem.transform.SetParent (contentPanel.transform, false);

		hostListItem.transform.localScale = Vector3.one;
	}

	void AddInternetHost(InternetHost host) {
		GameObject hostListItem = GameObject.Instantiate (hostListItemPrefab);
		HostListItem item = hostListItem.GetComponent<HostListItem>();
		SceneInfo sceneInfo = GameManagement.GetInstance ().SceneNameToSceneInfo (host.sceneName);
		item.Init (HostListItem.HostType.Internet, host.hostName, host.sceneName, host.sceneVersion, host.hostAddress, host.hostPort, host.numPlayers, host.maxPlayers, host.matchInfoSnapshot);
		hostListItem.transform.SetParent (contentPanel.transform, false);

		hostListItem.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Children are walked from the end so the indices stay valid. Destroy only takes effect after
	/// the frame, so DetachChildren removes them from the hierarchy at once and items added right
	/// after are the only children left.
	/// </summary>
	static void DestroyChildren(Transform transform){
		for(int i = transform.childCount - 1; i >= 0; i--) {
			GameObject.Destroy(transform.GetChild(i).gameObject);
		}
		transform.DetachChildren();
	}

	#region Model
	public void ClearAll() {
		internetHosts.Clear ();
		localHosts.Clear ();
	}


	bool PurgeOldLANHosts() {
		// Stale hosts are gathered first and removed afterwards, because removing from a
		// LinkedList while it is being enumerated would throw.
		LinkedList<LANHost> hostsToPurge = new LinkedList<LANHost>();
		foreach (LANHost localHost in localHosts) {
			if (Time.time - localHost.lastTimeUpdated > hostTimeoutTime) {
				hostsToPurge.AddLast (localHost);
			}
		}

		foreach (LANHost hostToPurge in hostsToPurge) {
			localHosts.Remove (hostToPurge);
		}

		//If any were actually purged, return true;
		return hostsToPurge.Count > 0;
	}

	bool PurgeOldInternetHosts() {
		LinkedList<InternetHost> hostsToPurge = new LinkedList<InternetHost>();
		foreach (InternetHost matchInternetHost in internetHosts) {
			if (Time.time - matchInternetHost.lastTimeUpdated > hostTimeoutTime) {
				hostsToPurge.AddLast (matchInternetHost);
			}
		}

		foreach (InternetHost hostToPurge in hostsToPurge) {
			internetHosts.Remove (hostToPurge);
		}

		//If any were actually purged, return true;
		return hostsToPurge.Count > 0;
	}

	public void AddHostListItem(string hostName,
	                            string sceneName,
	                            int sceneVersion,
	                            string hostAddress,
	                            int hostPort,
	                            int numPlayers,
	                            int maxPlayers) {

		LANHost newHost = new LANHost ();
		newHost.hostName = hostName;
		newHost.sceneName = sceneName;
		newHost.sceneVersion = sceneVersion;
		newHost.hostAddress = hostAddress;
		newHost.hostPort = hostPort;
		newHost.numPlayers = numPlayers;
		newHost.maxPlayers = maxPlayers;
		newHost.lastTimeUpdated = Time.time;

		bool foundMatch = false;
		foreach (LANHost host in localHosts) {
			// Address and port identify a host. Every matching entry is refreshed in place, and
			// the new record is appended only when none matches.
			if (host.hostAddress == newHost.hostAddress && host.hostPort == newHost.hostPort) {
				host.hostName = newHost.hostName;
				host.sceneName = newHost.sceneName;
				host.sceneVersion = newHost.sceneVersion;
				host.numPlayers = newHost.numPlayers;
				host.maxPlayers = newHost.maxPlayers;
				host.lastTimeUpdated = Time.time;
				foundMatch = true;
			}
		}
		if (!foundMatch) {
			localHosts.AddLast (newHost);
		}
	}

	public void AddInternetHostListItem(string hostName,
	                                    string hostAddress,
	                                    int hostPort,
	                                    string sceneName,
	                                    int sceneVersion,
	                                    int numPlayers,
	                                    int maxPlayers,
	                                    MatchInfoSnapshot matchInfoSnapshot = null) {

		InternetHost newInternetHost = new InternetHost ();
		newInternetHost.matchInfoSnapshot = matchInfoSnapshot;
		newInternetHost.hostName = hostName;
		newInternetHost.sceneName = sceneName;
		newInternetHost.sceneVersion = sceneVersion;
		newInternetHost.hostAddress = hostAddress;
		newInternetHost.hostPort = hostPort;
		newInternetHost.numPlayers = numPlayers;
		newInternetHost.maxPlayers = maxPlayers;
		newInternetHost.lastTimeUpdated = Time.time;

		bool foundMatch = false;
		foreach (InternetHost host in internetHosts) {
			if (host.hostAddress == newInternetHost.hostAddress && host.hostPort == newInternetHost.hostPort) {
				// A matching internet entry keeps its stored name and snapshot; only scene,
				// version, player counts and time are refreshed.
				host.sceneName = newInternetHost.sceneName;
				host.sceneVersion = newInternetHost.sceneVersion;
				host.numPlayers = newInternetHost.numPlayers;
				host.maxPlayers = newInternetHost.maxPlayers;
				host.lastTimeUpdated = Time.time;
				foundMatch = true;
			}
		}
		if (!foundMatch) {
			internetHosts.AddLast (newInternetHost);
		}
	}

	public void Flush() {
		// Once any host is known, LAN items follow the local header and internet items follow the
		// internet header; both headers are drawn even when one list is empty.
		if (internetHosts.Count > 0 || localHosts.Count > 0) {
			textSearching.SetActive (false);
			DestroyChildren (contentPanel.transform);
			AddHeader (localMatchesText);

			foreach (LANHost localHost in localHosts) {
				AddLANHost (localHost);
			}

			AddHeader (internetMatchesText);
			foreach (InternetHost internetHost in internetHosts) {
				AddInternetHost (internetHost);
			}
		} else {
			textSearching.SetActive (true);
			DestroyChildren (contentPanel.transform);
		}
	}

	#endregion
}
