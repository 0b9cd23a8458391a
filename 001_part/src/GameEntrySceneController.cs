/*
 * Runs the entry menu scene. Awake records the first instance as the static one and switches to
 * "Game Pre Entry" when no "Multiplayer Management" object exists. Start points the GameManagement
 * and MultiplayerManagement singletons at this menu, and may force an offline match. It then
 * dresses and places a showcase character, draws the unseen-items badge and hides the loading
 * screen. The public Start/Stop methods are UI entry points that show a loading screen and hand
 * off to MultiplayerManagement or SceneManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameEntrySceneController : MonoBehaviour {

	/// <summary>
	/// Set only by the first Awake; later instances leave it as it is.
	/// </summary>
	private static GameEntrySceneController instance;
    
    public InputField hostNameInputField;
    public HostListController hostListController;
	public GameObject[] introCharactersOptions;
	public Image shipBadgeImage;
	public Text shipBadgeText;
	/// <summary>
	/// The option currently on show; ChangeCharacter's random pick compares against it so a re-roll
	/// differs when it can.
	/// </summary>
	private GameObject character;
	
	public Button campaignButton;
	
    /// <summary>
    /// Lets StopFindingMatches call StopBroadcasting only after StartFindingMatches has run.
    /// </summary>
    private bool isFindingMatches;

    /// <summary>
    /// A non-empty value makes Start begin an offline match of that scene; the rest of Start still
    /// runs afterwards.
    /// </summary>
    public string forceLoadOfScene = string.Empty;
        
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        // Without a "Multiplayer Management" object in the scene, this controller swaps to "Game
        // Pre Entry" instead.
        if (!GameObject.Find("Multiplayer Management"))
        {            
            Debug.Log("Loading game entry");
            Debug.ClearDeveloperConsole();
            SceneManager.LoadScene("Game Pre Entry");
            return;
        }
    }
    
    private void Start()
    {
        if (forceLoadOfScene != null && forceLoadOfScene != string.Empty) {
            Debug.Log("Forcing load of scene " + forceLoadOfScene);
            MultiplayerManagement.GetInstance().StartOfflineMatch(forceLoadOfScene);
        }
        
        GameManagement.GetInstance().HideAlert();
        GameManagement.GetInstance().HideError();
        GameManagement.GetInstance().setupExitGoesToScene = "Game Entry";

        MultiplayerManagement.GetInstance().onlineScene = "Multiplayer Entry";
		    
        // -1 forces nothing, so first-time campaign visitors get option 1 and everyone else a
        // random option.
        ChangeCharacter(-1);
        
        if (GameManagement.GetInstance().savedData.firstTimeInCampaignScreen)
        {
            campaignButton.GetComponent<ThrobUI>().TurnOn();
        }
		
		DrawBadge();
		GameManagement.GetInstance().HideLoadingScreen();
    }
	
	public void DrawBadge() {
		// At zero the badge is hidden; otherwise it shows the count, e.g. 3 becomes "3".
		int countOfThings = GameManagement.GetInstance().savedData.CountOfUnseenThings();		
		if (countOfThings == 0)
		{
			shipBadgeImage.gameObject.SetActive(false);
		}
		else
		{
			shipBadgeImage.gameObject.SetActive(true);
			shipBadgeText.text = "" + countOfThings;
		}
	}
	
	/// <summary>
	/// Picks a character, hides every option, replaces the Hat and Cigar children with the saved
	/// choices, places the character between the camera's side edges and shows it.
	/// </summary>
	public void ChangeCharacter(int forceCharacter = -1)
	{ 
		if (forceCharacter >= 0 && forceCharacter < introCharactersOptions.Length) {
			character = introCharactersOptions[forceCharacter];
		} else if (GameManagement.GetInstance().savedData.firstTimeInCampaignScreen)
		{
			character = introCharactersOptions[1];
		}
		else
		{				
			// Up to 20 random draws look for an option other than the current one; if every draw
			// repeats it (e.g. a single option), the character stays the same.
			for (int i = 0; i < 20; i++)
			{
				GameObject newCharacter = introCharactersOptions[Random.Range(0, introCharactersOptions.Length)];
				if (newCharacter != character)
				{
					character = newCharacter;
					break;
				}					
			}
		}

		foreach (GameObject c in introCharactersOptions)
		{
			c.SetActive(false);
		}
		
		Transform hatTransform = null;
		Transform cigarTransform = null;
		
		// Passing true includes inactive children; if several share a name, the last one found
		// wins.
		foreach (Transform t in character.GetComponentsInChildren<Transform>(true))
		{			
			if (t.name == "Hat")
			{
				hatTransform = t;
			}
			if (t.name == "Cigar")
			{
				cigarTransform = t;
			}
		}
		
		if (hatTransform != null)
		{
			// The cigar comes from the saved hat's cigarID, so it is only refreshed when a Hat
			// anchor was found.
			DestroyChildren(hatTransform);
			int hatID = GameManagement.GetInstance().savedData.chosenHatID;
			GameObject hatPrefab = GameManagement.GetInstance().GetHatPrefab(hatID);
			if (hatPrefab != null)
			{
				Instantiate(hatPrefab, hatTransform);
			}
			
			HatInfo hatInfo = GameManagement.GetInstance().GetHatInfo(hatID);
			CigarInfo cigarInfo = GameManagement.GetInstance().GetCigarInfo(hatInfo.cigarID);
			if (cigarTransform != null && cigarInfo != null)
			{
				DestroyChildren(cigarTransform);	
				if (cigarInfo.prefab != null)
				{
					Instantiate(cigarInfo.prefab, cigarTransform);
				}
			}
		}
		
		Camera mainCamera = Camera.main;
        // Unity returns the frustum planes in the order left, right, bottom, top, near, far, so
        // indices 0 and 1 are the side edges.
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(mainCamera);
        Plane leftPlane = planes[0];
        Plane rightPlane = planes[1];

        Vector3 cameraRight = mainCamera.transform.TransformVector(Vector3.right);
        Vector3 p = character.transform.position;
        Ray ray = new Ray(p, cameraRight);
        Ray ray2 = new Ray(p, -cameraRight);
        float rayDistance = 0;
        float rayDistance2 = 0;

        // The hit flags are ignored; only the distances are used to find where the line through
        // the character meets each edge.
        leftPlane.Raycast(ray, out rayDistance);
        rightPlane.Raycast(ray2, out rayDistance2);
        float weight = 0.75f;
        // Blends the two edge points three quarters to one quarter; e.g. points at x=-8 and x=8
        // give x=-4.
        Vector3 newPosition = ray.GetPoint(rayDistance) * weight + ray2.GetPoint(rayDistance2) * (1.0f - weight);
        character.transform.position = newPosition;
        character.SetActive(true);
	}
	
	private static void DestroyChildren(Transform transform)
	{			
		// Destroy only takes effect later, so DetachChildren unparents the children at once and
		// the new prefab becomes the only child straight away.
		for (int i = transform.childCount - 1; i >= 0; i--)
		{			
			GameObject.Destroy(transform.GetChild(i).gameObject);
		}
		transform.DetachChildren();			
	}
    
    public static GameEntrySceneController GetInstance()
    {
        return instance;
    }

    public void StartHostLANMatch(string sceneName)
    {
        string gameName = hostNameInputField.text;
        GameManagement.GetInstance().ShowLoadingScreenFor(sceneName);
        MultiplayerManagement.GetInstance().StartHostLAN(sceneName, gameName);       
    }

    public void StartJoinLANMatch(string sceneName, string hostAddress, int hostPort)
    {
        GameManagement.GetInstance().ShowLoadingScreenFor(sceneName);
        MultiplayerManagement.GetInstance().StartJoinLan(sceneName, hostAddress, hostPort);
    }

    public void StartJoinInternetMatch(string sceneName, string hostAddress, int hostPort)
    {
        GameManagement.GetInstance().ShowLoadingScreenFor(sceneName);
        MultiplayerManagement.GetInstance().StartJoinInternet(sceneName, hostAddress, hostPort);
    }

    public void StartFindingMatches()
    {
        isFindingMatches = true;
        MultiplayerManagement.GetInstance().StartFindMatches();        
    }

    public void StopFindingMatches()
    {
        if (!isFindingMatches)
            return;

        isFindingMatches = false;
        MultiplayerManagement.GetInstance().StopBroadcasting();
    }

    public void StartSinglePlayerLevel()
    {
        GameManagement.GetInstance().ShowQuickLoadingScreen();
        // Once the intro has been seen, goes straight to level selection; otherwise the intro
        // plays as an offline match.
        if (GameManagement.GetInstance().savedData.hasShownIntro)
        {
            SceneManager.LoadScene("Campaign Level Selection", LoadSceneMode.Single);
        }
        else
        {
            MultiplayerManagement.GetInstance().StartOfflineMatch("Game Intro");
        }
    }

    public void CancelLoadingMatch()
    {
        MultiplayerManagement.GetInstance().CancelLoadingMatch();
    }

    public void OnSetup()
    {
        GameManagement.GetInstance().ShowQuickLoadingScreen();
        SceneManager.LoadScene("Setup");
    }
}
