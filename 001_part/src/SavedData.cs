/*
 * Keeps one player's progress and settings, reads and writes them as a single file, and answers
 * questions about them for the rest of the game. Save runs Finish, turns the object into JSON,
 * encrypts that text with StringCipher and writes the result through BinaryFormatter. Load
 * reverses those steps and runs Finish again, so collections missing from the file are seeded from
 * the GameManagement catalogs. Most mutators change the object in memory and then call Save, which
 * rewrites the whole file. Scene entries are created on demand, so even read methods can add
 * entries that are written on the next Save.
 */
using System;

using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;

using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine.Analytics.Experimental;
using UnityEngine.SceneManagement;

[Serializable]
public class SavedData 
{
	public enum GameDifficulty
	{
		Casual,
		Normal
	}

	private static string serializedDataPW = "REPLACE_WITH_SAVE_DATA_PASSWORD";
	private static string filename = "SavedData.bin";
	private static int currentVersionNumber = 1;

	/// <summary>
	/// Finish stamps this again on every Save and Load, so a loaded object ends up carrying
	/// currentVersionNumber.
	/// </summary>
	public int versionNumber = currentVersionNumber;

	public string chosenAvatarResourceName;
	public string name;
	public LinkedList<int> shipIDsUnlocked; // a bunch of ints. Referes to info.id
	public LinkedList<int> shipIDsVisible; // a subset of the id's unlocked that are also visible when choosing a hat.

	public int chosenCampaignShipID;
	public int chosenMultiplayerShipID;

	public LinkedList<int> blasterIDsUnlocked;
	public LinkedList<int> rocketIDsUnlocked;
	public LinkedList<int> bombIDsUnlocked;
	public LinkedList<int> hatIDsUnlocked;

	public int chosenHatID;

	public int lastUsedBlasterID = -1;
	public int lastUsedRocketID = -1;
	public int lastUsedBombID = -1;

	// this is an array of the blaster id's for each shipID!
	public Dictionary<int, List<int> > shipIDToChosenBlasterIDs;
	/// <summary>
	/// Same layout as the blaster map above: the list index is the slot and a padded slot holds -1.
	/// A ship missing from the map gets a one-item list [0] when it is first read.
	/// </summary>
	public Dictionary<int, List<int> > shipIDToChosenRocketIDs;
	public Dictionary<int, List<int> > shipIDToChosenBombIDs;

	public bool allPlanetsUnlocked;
	public int credits;

	/// <summary>
	/// Keyed by scene name. Entries appear lazily through GetOrAddSceneSavedData rather than being
	/// prepared for every scene.
	/// </summary>
	public Dictionary<string, SceneSavedData> sceneNameToSceneSavedData ;

	public float musicVolumePercentage = 1f;

	public bool hasShownIntro;
	public bool uploadNewTimings;

	public string myHatExchangeCode;
	public Dictionary<string, string> hatClaimCodesUsed;
	public Dictionary<string, string> scenesWhereAHatWasFound;

	public float touchJoystickSensitivity = 0.5f;
	public GameDifficulty gameDifficulty;
	public bool hasShownReasonForPlanetNames;

	public bool firstTimeInCampaignScreen = true;

	// SEEN 
	public LinkedList<int> shipIDsSeen;
	public LinkedList<int> hatIDsSeen;
	public LinkedList<int> blasterIDsSeen;
	public LinkedList<int> rocketIDsSeen;
	public LinkedList<int> bombIDsSeen;

	/// <summary>
	/// The int argument is not read. GameManagement must hold at least one avatar info, since the
	/// first one supplies the default avatar.
	/// </summary>
	public SavedData(int nothing)
	{
		// These Newtonsoft.Json AotHelper calls keep the generic list and dictionary types
		// available when the game is compiled ahead of time, so JSON loading can build them.
		AotHelper.EnsureList<string>();
		AotHelper.EnsureDictionary<int, List<int> >();
		AotHelper.EnsureDictionary<int, SceneSavedData>();
		AotHelper.EnsureDictionary<string, string>();
		AotHelper.EnsureList<int>();
		chosenAvatarResourceName = GameManagement.GetInstance().avatarInfos[0].avatarResourceName;
		name = "Soldier";
		sceneNameToSceneSavedData = new Dictionary<string, SceneSavedData>();
		hatClaimCodesUsed = new Dictionary<string, string>();
		scenesWhereAHatWasFound = new Dictionary<string, string>();
		musicVolumePercentage = 1.0f;
		touchJoystickSensitivity = 0.5f;
		allPlanetsUnlocked = false;

		// Finish fills each collection that is still null from the GameManagement catalogs, so a
		// new object starts with the items marked as unlocked at the beginning.
		this.Finish();
	}

	public void Save()
	{
		Save(this);
	}

	public void Save(object serializeObject)
	{
		// Finish runs first so that null collections are filled and the version is restamped
		// before writing. It acts on this object even when a different object is passed in to be
		// serialized.
		Finish ();

		string json = JsonConvert.SerializeObject(serializeObject);
		
		// Load decrypts with the same static password, so changing it makes existing save files
		// unreadable.
		string encrypted_json = StringCipher.Encrypt(json, serializedDataPW);
		
		BinaryFormatter binaryF = new BinaryFormatter(); // serialized version
		// FileMode.Create truncates any existing file, so each Save replaces the previous save
		// completely. BinaryFormatter stores the encrypted text as one serialized string object.
		using (Stream stream = new FileStream(Application.persistentDataPath + "/" + filename, FileMode.Create)) {
			binaryF.Serialize(stream, encrypted_json); // save
		}
	}

	public void SetBlasterID(int shipID, int index, int blasterID)
	{
		// GetBlasterIDs creates the ship's entry if it is absent. Because that happens before the
		// index check, a call with a negative index still leaves a [0] entry behind.
		List<int> blasterIDs = GetBlasterIDs(shipID);
		if(index < 0)
		{
			Debug.LogError("Trying to index below 0");
			return;
		}
		if(index >= blasterIDs.Count)
		{
			// Pads with -1 up to the requested slot. With a list [0] and index 2, the list becomes
			// [0, -1, -1] and then [0, -1, blasterID].
			for(int i = blasterIDs.Count; i < index + 1; i++)
				blasterIDs.Add(-1);
		}

		blasterIDs[index] = blasterID;
	}

	public int GetBlasterID(int shipID, int index)
	{
		List<int> blasterIDs = GetBlasterIDs(shipID);
		// Out-of-range slots return -1, the same value used for padding, so a caller cannot tell
		// an unset slot from one beyond the end of the list.
		if(index < 0 || index >= blasterIDs.Count)
			return -1;
		return blasterIDs[index];
	}

	public List<int> GetBlasterIDs(int shipID)
	{
		// A missing ship gets slot 0 preset to 0, and that list is stored. This also covers ships
		// added to the catalog after Finish first created the map.
		if(!shipIDToChosenBlasterIDs.ContainsKey(shipID))
		{
			List<int> blasterIDsTemp = new List<int>();
			blasterIDsTemp.Add(0);
			shipIDToChosenBlasterIDs[shipID] = blasterIDsTemp;
			return blasterIDsTemp;
		}

		return shipIDToChosenBlasterIDs[shipID];
	}

	//
	// ROCKETS
	//
	public void SetRocketID(int shipID, int index, int rocketID)
	{
		// Works like SetBlasterID over the rocket map: a negative index logs and returns, and a
		// larger index pads the list with -1.
		List<int> rocketIDs = GetRocketIDs(shipID);
		if (index < 0)
		{
			Debug.LogError("Trying to index below 0");
			return;
		}
		if (index >= rocketIDs.Count)
		{
			for (int i = rocketIDs.Count; i < index + 1; i++)
				rocketIDs.Add(-1);
		}

		rocketIDs[index] = rocketID;
	}

	public int GetRocketID(int shipID, int index)
	{
		// As with GetBlasterID, any index outside the list gives -1.
		List<int> rocketIDs = GetRocketIDs(shipID);
		if (index < 0 || index >= rocketIDs.Count)
			return -1;
		return rocketIDs[index];
	}

	public List<int> GetRocketIDs(int shipID)
	{
		// Lazily inserts [0] for an unknown ship, as GetBlasterIDs does.
		if (!shipIDToChosenRocketIDs.ContainsKey(shipID))
		{
			List<int> rocketIDsTemp = new List<int>();
			rocketIDsTemp.Add(0);
			shipIDToChosenRocketIDs[shipID] = rocketIDsTemp;
			return rocketIDsTemp;
		}

		return shipIDToChosenRocketIDs[shipID];
	}


	//
	// BOMBS
	//
	public void SetBombID(int shipID, int index, int bombID)
	{
		// Bomb slots follow the same rules as blaster and rocket slots, including padding with -1.
		List<int> bombIDs = GetBombIDs(shipID);
		if (index < 0)
		{
			Debug.LogError("Trying to index below 0");
			return;
		}
		if (index >= bombIDs.Count)
		{
			for (int i = bombIDs.Count; i < index + 1; i++)
				bombIDs.Add(-1);
		}

		bombIDs[index] = bombID;
	}

	public int GetBombID(int shipID, int index)
	{
		List<int> bombIDs = GetBombIDs(shipID);
		if (index < 0 || index >= bombIDs.Count)
			return -1;
		return bombIDs[index];
	}

	public List<int> GetBombIDs(int shipID)
	{
		// Unknown ships get a stored [0] list here as well.
		if (!shipIDToChosenBombIDs.ContainsKey(shipID))
		{
			List<int> bombIDsTemp = new List<int>();
			bombIDsTemp.Add(0);
			shipIDToChosenBombIDs[shipID] = bombIDsTemp;
			return bombIDsTemp;
		}

		return shipIDToChosenBombIDs[shipID];
	}


	/// <summary>
	/// Fills only fields that are null, so calling it again on a complete object changes nothing
	/// but the version stamp. The constructor, Save, Load and LockAllItems all rely on that.
	/// </summary>
	void Finish()
	{
		this.versionNumber = currentVersionNumber;

		// Seeds a [0] slot list for each ship in the catalog. A map loaded from a file is kept as
		// it is, and ships added later are handled by GetBlasterIDs.
		if(shipIDToChosenBlasterIDs == null)
		{
			shipIDToChosenBlasterIDs = new Dictionary<int, List<int> >();
			foreach(ShipInfo shipInfo in GameManagement.GetInstance().shipInfos)
			{
				List<int> blasterIDsTemp = new List<int>();
				blasterIDsTemp.Add(0);
				shipIDToChosenBlasterIDs[shipInfo.id] = blasterIDsTemp;
			}
		}

		if(shipIDToChosenRocketIDs == null)
		{
			shipIDToChosenRocketIDs = new Dictionary<int, List<int> >();
			foreach(ShipInfo shipInfo in GameManagement.GetInstance().shipInfos)
			{
				List<int> rocketIDsTemp = new List<int>();
				rocketIDsTemp.Add(0);
				shipIDToChosenRocketIDs[shipInfo.id] = rocketIDsTemp;
			}
		}

		if(shipIDToChosenBombIDs == null)
		{
			shipIDToChosenBombIDs = new Dictionary<int, List<int> >();
			foreach(ShipInfo shipInfo in GameManagement.GetInstance().shipInfos)
			{
				List<int> bombIDsTemp = new List<int>();
				bombIDsTemp.Add(0);
				shipIDToChosenBombIDs[shipInfo.id] = bombIDsTemp;
			}
		}

		// SEEN
		if(shipIDsSeen == null)
		{
			// The seen lists must exist before the unlocked lists below are seeded, because each
			// starting item is appended to both.
			shipIDsSeen = new LinkedList<int>();
		}

		// SEEN
		if(hatIDsSeen == null)
		{
			hatIDsSeen = new LinkedList<int>();
		}

		if(blasterIDsSeen == null)
		{
			blasterIDsSeen = new LinkedList<int>();
		}
		if(rocketIDsSeen == null)
		{
			rocketIDsSeen = new LinkedList<int>();
		}
		if(bombIDsSeen == null)
		{
			bombIDsSeen = new LinkedList<int>();
		}

		// Reset unlocked ships by default
		if(shipIDsUnlocked == null)
		{
			// Runs only when the list is null, either for a new save or after LockAllItems clears
			// it. Each starting item is also marked seen, so it does not count as unseen.
			shipIDsUnlocked = new LinkedList<int>();
			foreach(ShipInfo shipInfo in GameManagement.GetInstance().shipInfos)
			{
				if(shipInfo.isUnlockedAtBeginning)
				{
					this.shipIDsUnlocked.AddLast(shipInfo.id);
					this.shipIDsSeen.AddLast(shipInfo.id); // SEEN
				}
			}
		}

		if(blasterIDsUnlocked == null)
		{
			blasterIDsUnlocked = new LinkedList<int>();
			foreach(BlasterInfo blasterInfo in GameManagement.GetInstance().blasterInfos)
			{
				if(blasterInfo.isUnlockedAtBeginning)
				{
					this.blasterIDsUnlocked.AddLast(blasterInfo.id);
					this.blasterIDsSeen.AddLast(blasterInfo.id); // SEEN
				}
			}
		}

		if(rocketIDsUnlocked == null)
		{
			rocketIDsUnlocked = new LinkedList<int>();
			foreach(RocketInfo rocketInfo in GameManagement.GetInstance().rocketInfos)
			{
				if(rocketInfo.isUnlockedAtBeginning)
				{
					this.rocketIDsUnlocked.AddLast(rocketInfo.id);
					this.rocketIDsSeen.AddLast(rocketInfo.id); // SEEN
				}
			}
		}


		if(bombIDsUnlocked == null)
		{
			bombIDsUnlocked = new LinkedList<int>();
			foreach(BombInfo bombInfo in GameManagement.GetInstance().bombInfos)
			{
				if(bombInfo.isUnlockedAtBeginning)
				{
					this.bombIDsUnlocked.AddLast(bombInfo.id);
					this.bombIDsSeen.AddLast(bombInfo.id); // SEEN
				}
			}
		}

		if (shipIDsVisible == null)
		{
			// Visibility is seeded from isVisibleAtBeginning alone, independently of the unlocked
			// list, and adds nothing to the seen list.
			shipIDsVisible = new LinkedList<int>();
			foreach (ShipInfo shipInfo in GameManagement.GetInstance().shipInfos)
			{
				if (shipInfo.isVisibleAtBeginning)
					this.shipIDsVisible.AddLast(shipInfo.id);
			}
		}

		if(hatIDsUnlocked == null)
		{
			hatIDsUnlocked = new LinkedList<int>();
			foreach(HatInfo hatInfo in GameManagement.GetInstance().hatInfos)
			{
				if(hatInfo.isUnlockedAtBeginning)
				{
					this.hatIDsUnlocked.AddLast(hatInfo.id);
					this.hatIDsSeen.AddLast(hatInfo.id); // SEEN
				}
			}
		}

		// Set all scene's for this save data by default
		if(sceneNameToSceneSavedData == null)
		{
			sceneNameToSceneSavedData = new Dictionary<string, SceneSavedData>();
		}

		if(hatClaimCodesUsed == null)
		{
			hatClaimCodesUsed = new Dictionary<string, string>();
		}

		if(scenesWhereAHatWasFound == null)
		{
			scenesWhereAHatWasFound = new Dictionary<string, string>();
		}
	}

	// Static method that returns a instance 
	//   because when creating instances with json, there is no initializer the value types like bools and ints will end up with default values i.e.: false and 0
	public static SavedData Load()
	{
		// The path is built the same way as in Save, so both methods use the same file under the
		// persistent data path.
		String path = Application.persistentDataPath + "/" + filename;
		
		if(File.Exists(path))
		{
			BinaryFormatter binaryF = new BinaryFormatter();
			binaryF.Binder = new StringOnlyBinder();
			string encrypted_json;
			using (Stream stream = File.Open(path, FileMode.Open)) {
				encrypted_json = (string)binaryF.Deserialize(stream);
			}
			string json = StringCipher.Decrypt(encrypted_json, serializedDataPW);
			
			// Finish below fills any collections an older file lacks and restamps the version.
			// Nothing is written back until the next Save.
			SavedData savedData = JsonConvert.DeserializeObject(json, typeof(SavedData)) as SavedData;

			// A file that is missing, empty or undecryptable is not handled here. An exception
			// from Deserialize, Decrypt or JSON parsing propagates out, with the file closed.
			savedData.Finish();

			return savedData;
		}
		
		// Return a new object
		return new SavedData(0);
	}

	// The save file only ever holds a string, so no other type may be bound
	private sealed class StringOnlyBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			throw new SerializationException("Unexpected type in saved data: " + typeName);
		}
	}

	public SceneSavedData GetOrAddSceneSavedData()
	{
		Scene scene = SceneManager.GetActiveScene();
		return GetOrAddSceneSavedData(scene.name);
	}

	public SceneSavedData GetOrAddSceneSavedData(string sceneName)
	{
		// The lookup serves only to log unknown names; an entry is still created and stored for
		// any name passed in.
		SceneInfo sceneInfo = GameManagement.GetInstance().SceneNameToSceneInfo(sceneName);

		if (sceneInfo == null)
		{
			Debug.LogError("Could not find scene name for SceneNameToSceneInfo '" + sceneName + "'");
		}

		// Get or add savedSceneObject
		if(sceneNameToSceneSavedData.ContainsKey(sceneName))
		{
			return sceneNameToSceneSavedData[sceneName];
		}
		// The new entry is added to the map and returned by reference, so flags that callers set
		// on it are written on the next Save.
		SceneSavedData ssd = new SceneSavedData();
		// Try to fix a mysteriously issue where it returns a SceneSavedData with null starKeysAchieved
		if(ssd.starKeysAchieved == null)
		{
			ssd.starKeysAchieved = new HashSet<string>();
		}
		
		sceneNameToSceneSavedData.Add(sceneName, ssd);
		return ssd;
	}


	/////////////////
	///////////////// 
	///////////////// STAR STUFF
	/////////////////
	/////////////////

	private bool CheckStarKeyExists(string starKey)
	{
		Scene scene = SceneManager.GetActiveScene();
		return CheckStarKeyExists(scene.name, starKey);
	}

	/// <summary>
	/// Linear scan of the scene's star list. An unknown scene logs an error and counts as the key
	/// not existing.
	/// </summary>
	private bool CheckStarKeyExists(string sceneName, string starKey)
	{
		SceneInfo sceneInfo = GameManagement.GetInstance().SceneNameToSceneInfo(sceneName);
		if (sceneInfo == null)
		{
			Debug.LogError("No scene info found for scene " + sceneName);
			return false;
		}
		foreach (StarInfo starInfo in sceneInfo.stars)
		{
			if (starInfo.key == starKey)
				return true;
		}
		return false;
	}

	private void AwardAllStars()
	{
		// Goes through AddStarKeyAchieved for each star. On Casual only stars keyed "win" are
		// recorded, and each newly recorded star triggers its own Save.
		foreach(SceneInfo sceneInfo in GameManagement.GetInstance().singleplayerSceneInfos)
		{
			foreach(StarInfo starInfo in sceneInfo.stars)
			{
				AddStarKeyAchieved(starInfo.key, sceneNameOverride:sceneInfo.sceneName);
			}
		}
	}

	private bool AllStarsAwarded()
	{
		// Stops at the first missing star. Because IsStarKeyAchieved goes through
		// GetOrAddSceneSavedData, this check also adds empty entries for singleplayer scenes not
		// yet visited.
		foreach(SceneInfo sceneInfo in GameManagement.GetInstance().singleplayerSceneInfos)
		{
			foreach(StarInfo starInfo in sceneInfo.stars)
			{
				if(!IsStarKeyAchieved(sceneName : sceneInfo.sceneName, starKey : starInfo.key))
				{
					return false;
				}
			}
		}
		return true;
	}



	public void AddStarKeyAchieved(string starKey, bool warnOnNonExistantStarKeys = true, string sceneNameOverride = null)
	{
		// Difficulty is read from the savedData held by GameManagement, not from this object's
		// field. On Casual only the "win" key gets past this check.
		if(GameManagement.GetInstance().savedData.gameDifficulty == SavedData.GameDifficulty.Casual && starKey != "win")
		{
			return;
		}
		// When warnOnNonExistantStarKeys is true, an unknown key is logged and still recorded.
		// When it is false, the key is dropped without a log.
		if (!(sceneNameOverride != null ? CheckStarKeyExists(sceneNameOverride, starKey) : CheckStarKeyExists(starKey)))
		{
			if (warnOnNonExistantStarKeys)
			{
				Debug.LogError("Star Key '" + starKey + "' does not exist");
			}
			else
			{
				return;
			}
		}
		
		SceneSavedData ssd;
		if(sceneNameOverride != null)
			ssd = GetOrAddSceneSavedData(sceneNameOverride);
		else
			ssd = GetOrAddSceneSavedData();
		
		// Entries loaded from JSON may carry a null set, so the set is created before use.
		if(ssd.starKeysAchieved == null)
		{
			ssd.starKeysAchieved = new HashSet<string>();
		}
		
		// A key that is already recorded returns here, before the analytics event and the file
		// write.
		if (ssd.starKeysAchieved.Contains(starKey))
		{
			return;
		}
		
		ssd.starKeysAchieved.Add (starKey);
		Debug.Log ("STAR ACHIEVED! (" + starKey + ")");

		// Once every singleplayer star is recorded, hat ID 10 is appended to the unlocked hats.
		// The Contains check means it is added at most once.
		if(AllStarsAwarded() && !hatIDsUnlocked.Contains(10))
		{
			Debug.Log("Beanie awarded!");
			hatIDsUnlocked.AddLast(10);
		}
		
		string description = starKey;
		Dictionary<string, object> details = new Dictionary<string, object>();
		// levelName is the scene the star was stored under: the override if one was given, else
		// the active scene.
		details.Add("levelName", (sceneNameOverride==null)?SceneManager.GetActiveScene().name:sceneNameOverride);
		AnalyticsEvent.AchievementUnlocked(description,details);
		
		// Each newly recorded star rewrites the save file.
		Save();
	}

	public bool IsStarKeyAchieved(string sceneName, string starKey)
	{
		// An unknown key only logs. The lookup still runs and returns false unless that key was
		// recorded anyway.
		if (!CheckStarKeyExists(sceneName, starKey))
		{
			Debug.LogError("Star Key '" + starKey + "' does not exist");
		}
		
		SceneSavedData ssd = GetOrAddSceneSavedData(sceneName);
		// When loading the saved data, the constructor is not run and so we can't be sure this list is not null
		if (ssd.starKeysAchieved == null)
		{
			ssd.starKeysAchieved = new HashSet<string>();
		}
		return ssd.starKeysAchieved.Contains(starKey);
	}

	public bool IsStarKeyAchieved(string starKey)
	{
		Scene scene = SceneManager.GetActiveScene();
		
		return IsStarKeyAchieved(scene.name, starKey);
	}

	public void ClearAllStarKeysAchieved()
	{
		// Replaces the star sets of every singleplayer and multiplayer scene with empty ones,
		// creating entries where needed. Entries for other scene names keep their stars.
		foreach(SceneInfo singleplayerSceneInfo in GameManagement.GetInstance().singleplayerSceneInfos)
		{
			SceneSavedData ssd = GetOrAddSceneSavedData(singleplayerSceneInfo.sceneName);
			ssd.starKeysAchieved = new HashSet<string>();
		}
		foreach(SceneInfo multiplayerSceneInfo in GameManagement.GetInstance().multiplayerSceneInfos)
		{
			SceneSavedData ssd = GetOrAddSceneSavedData(multiplayerSceneInfo.sceneName);
			ssd.starKeysAchieved = new HashSet<string>();
		}
		
		Save();
	}






	/////////////////
	///////////////// 
	///////////////// OTHERS
	/////////////////
	/////////////////
	public void SetSceneStarted()
	{
		SceneSavedData ssd = GetOrAddSceneSavedData();
		// Returns before saving when the flag is already set, so the file is written only on the
		// first start of a scene.
		if(ssd.started)
			return;
		
		ssd.started = true;

		Save();
	}

	public bool GetSceneStarted(string sceneName)
	{
		SceneSavedData ssd = GetOrAddSceneSavedData(sceneName);
		return ssd.started;
	}

	
	public void SetSceneCompleted(float timeToComplete)
	{
		SceneSavedData ssd = GetOrAddSceneSavedData();
		ssd.completed = true;
		// A fastestTime of 0 means no time is stored yet. Example: with 12.5 stored, a new 10.2 on
		// Normal stores 10.2 and sets uploadNewTimings. On Casual the scene is only marked
		// completed and the old time stays.
		if(ssd.fastestTime == 0.0f || timeToComplete < ssd.fastestTime)
		{
			if(gameDifficulty==GameDifficulty.Normal)
			{
				ssd.fastestTime = timeToComplete;
				uploadNewTimings = true;
			}
		}
		Save();
	}

	public bool GetSceneCompleted(string sceneName)
	{
		SceneSavedData ssd = GetOrAddSceneSavedData(sceneName);
		return ssd.completed;
	}

	public string GetSceneFastestTimeString(string sceneName)
	{
		SceneSavedData ssd = GetOrAddSceneSavedData(sceneName);
		string str = "--";
		// Example: a completed scene with fastestTime 10.2 gives "10.200s". An unfinished scene,
		// or one with no stored time, gives "--".
		if(ssd.completed && ssd.fastestTime > 0.0f)
		{
			str = "" + ssd.fastestTime.ToString("F3") + "s";
		}
		return str;
	}



	public void LockAllLevels()
	{
		// Only scenes that already have an entry are reset, and allPlanetsUnlocked is left
		// unchanged.
		foreach (KeyValuePair<string, SceneSavedData> entry in sceneNameToSceneSavedData)
		{
			entry.Value.started = false;
			entry.Value.completed = false;
		}
		this.Save ();
	}

	public void UnlockAllLevels()
	{
		// Marks every existing entry completed but not started, then sets allPlanetsUnlocked.
		foreach(KeyValuePair<string, SceneSavedData> entry in sceneNameToSceneSavedData)
		{
			entry.Value.started = false;
			entry.Value.completed = true;
		}

		this.allPlanetsUnlocked = true;
		this.Save ();
	}

	public void UnlockAllItems()
	{
		// Unlock all ships
		foreach(ShipInfo shipInfo in GameManagement.GetInstance().shipInfos)
		{
			// The seen lists are not touched here, so items unlocked by this call that were never
			// seen count as unseen afterwards.
			shipIDsUnlocked.AddLast(shipInfo.id);
		}
		//unlock all collectables
		foreach(HatInfo hatInfo in GameManagement.GetInstance().hatInfos)
		{
			hatIDsUnlocked.AddLast(hatInfo.id);
		}
		foreach(BlasterInfo blasterInfo in GameManagement.GetInstance().blasterInfos)
		{
			blasterIDsUnlocked.AddLast(blasterInfo.id);
		}
		foreach(RocketInfo rocketInfo in GameManagement.GetInstance().rocketInfos)
		{
			rocketIDsUnlocked.AddLast(rocketInfo.id);
		}
		foreach(BombInfo bombInfo in GameManagement.GetInstance().bombInfos)
		{
			bombIDsUnlocked.AddLast(bombInfo.id);
		}
		
		// Records every singleplayer star through AddStarKeyAchieved, which saves once per new
		// star and can unlock hat ID 10. On Casual only "win" stars are recorded.
		AwardAllStars();
		
		Save ();
	}

	public void LockAllItems()
	{
		// Nulling the unlocked lists lets Finish below re-seed them with only the starting items.
		// The seen lists, visible ships and chosen slots are kept.
		shipIDsUnlocked = null;
		hatIDsUnlocked = null;
		blasterIDsUnlocked = null;
		rocketIDsUnlocked = null;
		bombIDsUnlocked = null;

		// Make sure to reset the hats pickups
		scenesWhereAHatWasFound = new Dictionary<string, string>();

		Finish();
		Save ();
	}

	public void SetDifficulty(GameDifficulty newDifficulty)
	{
		// Only sets the field; nothing is saved until some later call to Save.
		gameDifficulty = newDifficulty;
	}

	public string GetDifficultyDescription()
	{
		if(gameDifficulty == GameDifficulty.Casual)
			return "Casual";
		if(gameDifficulty == GameDifficulty.Normal)
			return "Normal";
		
		// Reached only for a value outside the two named members, such as an int cast to the enum.
		return "Unknown";
	}





	/////////////////
	///////////////// 
	///////////////// SEEN
	/////////////////
	/////////////////

	public int CountOfUnseenShips()
	{
		// Ships count only when they are unlocked, not yet seen and visible. The other item counts
		// below skip the visibility test.
		int countOfUnseenShips = 0;
		foreach (ShipInfo shipInfo in GameManagement.GetInstance().shipInfos)
		{
			if (shipIDsUnlocked.Contains(shipInfo.id) &&
				!shipIDsSeen.Contains(shipInfo.id) &&
				shipIDsVisible.Contains(shipInfo.id))
			{
				countOfUnseenShips ++;
			}
		}
		return countOfUnseenShips;
	}

	public int CountOfUnseenHats()
	{
		int countOfUnseenHats = 0;
		// Because the loop walks the catalog, IDs in the unlocked list that have no catalog entry
		// are not counted.
		foreach(HatInfo hatInfo in GameManagement.GetInstance().hatInfos)
		{
			if(hatIDsUnlocked.Contains(hatInfo.id) && !hatIDsSeen.Contains(hatInfo.id))
			{
				countOfUnseenHats ++;
			}
		}
		return countOfUnseenHats;
	}

	public int CountOfUnseenBlasters()
	{
		int countOfUnseenBlasters = 0;
		foreach(BlasterInfo blasterInfo in GameManagement.GetInstance().blasterInfos)
		{
			if(blasterIDsUnlocked.Contains(blasterInfo.id) && !blasterIDsSeen.Contains(blasterInfo.id))
			{
				countOfUnseenBlasters ++;
			}
		}
		return countOfUnseenBlasters;
	}

	public int CountOfUnseenRockets()
	{
		int countOfUnseenRockets = 0;
		foreach(RocketInfo rocketInfo in GameManagement.GetInstance().rocketInfos)
		{
			if(rocketIDsUnlocked.Contains(rocketInfo.id) && !rocketIDsSeen.Contains(rocketInfo.id))
			{
				countOfUnseenRockets ++;
			}
		}
		return countOfUnseenRockets;
	}

	public int CountOfUnseenBombs()
	{
		int countOfUnseenBombs = 0;
		foreach(BombInfo bombInfo in GameManagement.GetInstance().bombInfos)
		{
			if(bombIDsUnlocked.Contains(bombInfo.id) && !bombIDsSeen.Contains(bombInfo.id))
			{
				countOfUnseenBombs ++;
			}
		}
		return countOfUnseenBombs;
	}

	public int CountOfUnseenThings()
	{
		// Sum of the five per-category counts. Each one walks its GameManagement catalog and does
		// linear Contains lookups on linked lists.
		int countOfUnseenItems = 0;
		countOfUnseenItems += CountOfUnseenShips();
		countOfUnseenItems += CountOfUnseenHats();
		countOfUnseenItems += CountOfUnseenBlasters();
		countOfUnseenItems += CountOfUnseenRockets();
		countOfUnseenItems += CountOfUnseenBombs();
		return countOfUnseenItems;
	}
}
