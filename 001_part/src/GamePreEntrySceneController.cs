/*
 * Decides at startup whether this process runs as a dedicated server or as a client. On a Linux
 * player, or when forceDedicatedServer is set, Awake mutes the camera's audio listener and
 * activates serverGoodies, and Start waits for the master server connection before launching a
 * dedicated server. Otherwise serverGoodies is destroyed and the "Game Entry" scene loads. Awake
 * and Start test the same condition, so the connection listener is registered only on the server
 * path.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Barebones.MasterServer;
using System;

public class GamePreEntrySceneController : MonoBehaviour
{
	public GameObject serverGoodies;

    // -------------------- *************************** -------------------- //

    [NonSerialized]
	public bool forceDedicatedServer;

    // -------------------- *************************** -------------------- //

    private void Awake()
    {
		if (forceDedicatedServer)
		{
			Debug.LogError("forceDedicatedServer on!");
		}

		if (Application.platform == RuntimePlatform.LinuxPlayer || forceDedicatedServer)
		{		
			GameObject.Find("Camera").GetComponent<AudioListener>().enabled = false;
			serverGoodies.SetActive(true);
		}
		else
		{			
			Destroy(serverGoodies);
			SceneManager.LoadScene("Game Entry");
		}
    }
	
	// Use this for initialization
	private void Start ()
    {		
		if (Application.platform == RuntimePlatform.LinuxPlayer || forceDedicatedServer)
		{
			Msf.Connection.AddConnectionListener(OnConnectedToMaster, true);	
		}	

		
	}

	private void OnConnectedToMaster()
	{	
		string levelToLoad;
		if (forceDedicatedServer)
		{
			// Forced mode uses a fixed level and skips the launch-argument check.
			levelToLoad = "Multiplayer Level - Bomb Delivery";
		}
		else
		{		
			// Without a scene argument, no server is started.
			if (!Msf.Args.IsProvided(Msf.Args.Names.LoadScene))
			{
				Logs.Error("A scene to load was not provided");
				return;
			}
			
			levelToLoad = Msf.Args.LoadScene;
		}
		// Address and port replace the manager's values only when the matching arguments are
		// provided.
		if (Msf.Args.IsProvided(Msf.Args.Names.MachineIp))
		{
			MultiplayerManagement.GetInstance().networkAddress = Msf.Args.MachineIp;
		}
		if (Msf.Args.IsProvided(Msf.Args.Names.AssignedPort))
		{
			MultiplayerManagement.GetInstance().networkPort = Msf.Args.AssignedPort;
		}
		MultiplayerManagement.GetInstance().isDedicatedServer = true;
		MultiplayerManagement.GetInstance().StartDedicatedServer(levelToLoad, "Host name");
	}
}
