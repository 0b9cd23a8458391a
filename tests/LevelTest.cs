using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// Campaign levels: the scene is listed in the catalogue (script "&lt;scene without spaces&gt;Script"
/// unless given; stars "win", "speedRun" and `stars`), built as the scene holds it (camera, space
/// ship, HUD, "Scene Management" with two teams and a spawn each, "GamePlayManagement" with the
/// level component, whose inspector objects `fill` makes) and started offline; the local player
/// joins through OnServerAddPlayer.
/// </summary>
public abstract class LevelTest : GameTest {
	protected static T Play<T>(string sceneName, Action<T> fill = null, Type playerType = null, Action<GameObject> playerExtras = null, string script = null, string[] stars = null) where T : Component {
		GameManagement gm = BootGame();
		// The player chose Normal at the campaign setup, where every star counts.
		gm.savedData.gameDifficulty = SavedData.GameDifficulty.Normal;
		SceneInfo info = new SceneInfo {
			sceneName = sceneName, scriptResourceName = script ?? sceneName.Replace(" ", "") + "Script",
			stars = new[] { "win", "speedRun" }.Union(stars ?? new string[0]).Select(key => new StarInfo { key = key, description = key }).ToArray(),
			unlockShipIDsOnCompletion = new int[0], unlockBlasterIDsOnCompletion = new int[0], unlockRocketIDsOnCompletion = new int[0], unlockBombIDsOnCompletion = new int[0],
		};
		gm.singleplayerSceneInfos = gm.singleplayerSceneInfos.Append(info).ToArray();
		GameObject player = Heli("Player", playerType, playerExtras);
		player.tag = "Player";
		gm.defaultHelicopterPrefab = player.GetComponent<HelicopterController>();
		EngineHost.RegisterScene(sceneName, () => {
			Camera main = BootScenes.Add<Camera>("Main Camera", null);
			main.tag = "MainCamera";
			main.gameObject.AddComponent<SimpleFollow>();
			Build<SpaceShipController>("Space Ship");
			Build<StandardHeliControlHUDController>("HUD");
			Build<SceneManagement>("Scene Management", scene => {
				scene.mainCamera = main;
				for (int teamID = 1; teamID <= 2; teamID++) {
					Spawn spawn = Build<Spawn>("Spawn " + teamID);
					spawn.transform.position = new Vector3((teamID - 1) * 200f, 0f, 0f);
					scene.teams.Add(new Team { teamID = teamID, checkpointNumberToSpawnGroup = new[] { new PlayerGroupSpawn { playerSpawns = new[] { spawn } } } });
				}
				scene.singlePlayerPostMissionModal = Build<UISinglePlayerCampaignPostMissionModal>("Post Mission");
			});
			Build<GamePlayManagement>("GamePlayManagement", gamePlay => {
				T level = gamePlay.gameObject.AddComponent<T>();
				fill?.Invoke(level);
			});
		});
		MultiplayerManagement.GetInstance().StartOfflineMatch(sceneName);
		WaitForPlayer();
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>A scene object, its inspector set by `fill` (or FillReferences) before it wakes.</summary>
	static T Build<T>(string name, Action<T> fill = null) where T : Component {
		GameObject go = BootScenes.Make(name, null, false);
		T component = go.AddComponent<T>();
		(fill ?? FillReferences)(component);
		go.SetActive(true);
		return component;
	}

	/// <summary>A helicopter prefab: collider, rigidbody, stats, and a body with hat, cigar, grabber trigger and beam.</summary>
	protected static GameObject Heli(string name, Type type = null, Action<GameObject> extras = null) {
		GameObject heli = BootScenes.Make(name, null, false);
		heli.AddComponent<BoxCollider>();
		heli.AddComponent<EntityStats>();
		heli.AddComponent<Rigidbody>();
		HelicopterBody body = BootScenes.Add<HelicopterBody>("Body", heli.transform);
		body.hatTransform = BootScenes.Make("Hat", body.transform).transform;
		body.cigarTransform = BootScenes.Make("Cigar", body.transform).transform;
		body.tractorBeamGrabber = BootScenes.Make("Grabber", body.transform);
		body.tractorBeamGrabber.AddComponent<BoxCollider>().isTrigger = true;
		body.tractorBeamGrabber.AddComponent<ColliderDetection>();
		BootScenes.Add<LineRenderer>("Beam", body.transform).gameObject.AddComponent<BeamRenderer>();
		((HelicopterController)heli.AddComponent(type ?? typeof(HelicopterController))).respawnDelay = 0.1f;
		extras?.Invoke(heli);
		EngineHost.MakePrefab(heli);
		heli.SetActive(true);
		return heli;
	}

	/// <summary>A team's base as the scene holds one: force field, smoke, spawn limiter and point.</summary>
	protected static BaseControl Base(int team) {
		GameObject go = BootScenes.Make("Base " + team, null, false);
		BaseControl baseControl = go.AddComponent<BaseControl>();
		baseControl.team = team;
		Transform forceField = BootScenes.Make("Force Field", go.transform).transform;
		BootScenes.Make("Force Field Mesh Front", forceField);
		BootScenes.Make("Force Field Mesh Back", forceField);
		BootScenes.Make("Smoke", go.transform);
		BootScenes.Add<EntityDetection>("Spawn Limiter", go.transform);
		BootScenes.Make("SpawnTransform", go.transform);
		FillReferences(baseControl);
		go.SetActive(true);
		GameObject.Find("Scene Management").GetComponent<SceneManagement>().GetTeamByTeamID(team).baseControl = baseControl;
		return baseControl;
	}

	static void WaitForPlayer() {
		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance() != null && SceneManagement.GetInstance().localPlayer != null, 5f), string.Join("\n", EngineHost.logs));
		EngineHost.Step();
	}

	/// <summary>
	/// Fills a component's unset inspector references with children of their own (each with a
	/// "Text" label; a Mover gets two waypoints, a SpriteFader an Image) and its arrays with empty ones.
	/// </summary>
	protected static void FillReferences(Component component) {
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type type = field.FieldType;
			// A minimap needs its markers in the scene; level scenes here go without one.
			if (field.GetValue(component) != null || type == typeof(MiniMapManagement)) {
				continue;
			}
			if (type.IsArray) {
				field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
			} else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) {
				GameObject child = BootScenes.Make(field.Name, component.transform, false);
				BootScenes.Add<TextMeshProUGUI>("Text", child.transform);
				if (type == typeof(Mover) || type == typeof(npc_SuperTank)) {
					child.AddComponent<Mover>().waypoints = new[] { BootScenes.Make(field.Name + " 0").transform, BootScenes.Make(field.Name + " 1").transform };
				}
				if (type == typeof(SpriteFader)) {
					child.AddComponent<Image>();
				}
				field.SetValue(component, type == typeof(GameObject) ? child : child.GetComponent(type) ?? child.AddComponent(type));
				child.SetActive(true);
			}
		}
	}

	protected static void Send(string message) {
		GamePlayManagement.GetInstance().SendMessage(message);
	}

	/// <summary>The id of the conversation on show, or null.</summary>
	protected static string Showing() {
		object conversation = typeof(DialogManager).GetField("conversation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DialogManager.GetInstance());
		return ((DialogManager.Conversation)conversation)?.conversationID;
	}

	protected static string LastLine() {
		return DialogManager.GetInstance().quickDialogUI.dialogText.text;
	}

	/// <summary>The line on show, after which the player taps Next (one-line conversations end).</summary>
	protected static string Next() {
		Assert.True(DialogManager.GetInstance().IsInConversation());
		string line = LastLine();
		DialogManager.GetInstance().OnNextDialogRequested();
		return line;
	}

	protected static void LoseAllLives() {
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		player.lives = 1;
		player.entityStats.ServerInstantKill();
		EngineHost.Step();
		Assert.True(Logged("You lost!"));
	}

	protected static void Retry() {
		SceneManagement.GetInstance().RestartLevel();
		WaitForPlayer();
	}

	/// <summary>The level is played again and the player loses every life: it ends lost.</summary>
	protected static void RetryAndLoseAllLives() {
		Retry();
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		for (int i = 0; i < 6 && !EngineHost.logs.Contains("You lost!"); i++) {
			player.entityStats.ServerInstantKill();
			EngineHost.RunFor(0.5f);
		}
		Assert.Contains("You lost!", EngineHost.logs);
		Assert.True(SceneManagement.GetInstance().singlePlayerPostMissionModal.failedRetryButton.gameObject.activeSelf);
	}

	protected static void AssertWon() {
		Assert.Contains("You win!", EngineHost.logs);
		Assert.True(SceneManagement.GetInstance().IsStarAchieved("win"));
		Assert.True(SceneManagement.GetInstance().singlePlayerPostMissionModal.successQuitButton.gameObject.activeSelf);
	}
}
