using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// Campaign levels: the scene is listed in the catalogue (script "&lt;scene without spaces&gt;Script"),
/// built as the scene holds it ("Scene Management", the space ship, "GamePlayManagement" with the
/// level component, whose inspector objects `fill` makes) and started offline; the local player
/// joins through OnServerAddPlayer.
/// </summary>
public abstract class LevelTest : GameTest {
	protected static T Play<T>(string sceneName, Action<T> fill = null, Type playerType = null, Action<GameObject> playerExtras = null) where T : Component {
		GameManagement gm = BootGame();
		gm.savedData.gameDifficulty = SavedData.GameDifficulty.Normal;
		SceneInfo info = new SceneInfo {
			sceneName = sceneName, scriptResourceName = sceneName.Replace(" ", "") + "Script",
			stars = new[] { new StarInfo { key = "win", description = "Win" }, new StarInfo { key = "speedRun", description = "Be quick" } },
			unlockShipIDsOnCompletion = new int[0], unlockBlasterIDsOnCompletion = new int[0], unlockRocketIDsOnCompletion = new int[0], unlockBombIDsOnCompletion = new int[0],
		};
		gm.singleplayerSceneInfos = gm.singleplayerSceneInfos.Append(info).ToArray();
		GameObject player = BootScenes.Make("Player", null, false);
		player.tag = "Player";
		player.AddComponent<BoxCollider>();
		player.AddComponent<EntityStats>();
		player.AddComponent<Rigidbody>();
		HelicopterBody body = BootScenes.Add<HelicopterBody>("Body", player.transform);
		body.hatTransform = BootScenes.Make("Hat", body.transform).transform;
		body.cigarTransform = BootScenes.Make("Cigar", body.transform).transform;
		body.tractorBeamGrabber = BootScenes.Make("Grabber", body.transform);
		gm.defaultHelicopterPrefab = (HelicopterController)player.AddComponent(playerType ?? typeof(HelicopterController));
		playerExtras?.Invoke(player);
		EngineHost.MakePrefab(player);
		player.SetActive(true);
		EngineHost.RegisterScene(sceneName, () => {
			Camera main = BootScenes.Add<Camera>("Main Camera", null);
			main.tag = "MainCamera";
			main.gameObject.AddComponent<SimpleFollow>();
			SpaceShipController ship = BootScenes.Add<SpaceShipController>("Space Ship", null);
			ship.camera = BootScenes.Add<Camera>("Space Ship Camera", ship.transform);
			ship.telescreenCamera = BootScenes.Add<Camera>("Telescreen Camera", ship.transform);

			GameObject sceneObject = BootScenes.Make("Scene Management", null, false);
			SceneManagement scene = sceneObject.AddComponent<SceneManagement>();
			scene.mainCamera = main;
			scene.teams.Add(new Team { teamID = 1, checkpointNumberToSpawnGroup = new PlayerGroupSpawn[0] });
			scene.singlePlayerPostMissionModal = BootScenes.Make("Post Mission", null, false).AddComponent<UISinglePlayerCampaignPostMissionModal>();
			FillReferences(scene.singlePlayerPostMissionModal);
			sceneObject.SetActive(true);

			GameObject gamePlay = BootScenes.Make("GamePlayManagement", null, false);
			gamePlay.AddComponent<GamePlayManagement>();
			T level = gamePlay.AddComponent<T>();
			fill?.Invoke(level);
			gamePlay.SetActive(true);
		});
		MultiplayerManagement.GetInstance().StartOfflineMatch(sceneName);
		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance() != null && SceneManagement.GetInstance().localPlayer != null, 5f), string.Join("\n", EngineHost.logs));
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// Fills a component's empty inspector references with plain children (each with a "Text"
	/// label) and its arrays with empty ones.
	/// </summary>
	protected static void FillReferences(Component component) {
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
			if (field.GetValue(component) != null) {
				continue;
			}
			if (field.FieldType.IsArray) {
				field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
			} else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract) {
				GameObject child = BootScenes.Make(field.Name, component.transform);
				BootScenes.Add<TextMeshProUGUI>("Text", child.transform);
				field.SetValue(component, child.AddComponent(field.FieldType));
			}
		}
	}

	/// <summary>The line on show, after which the player taps Next (one-line conversations end).</summary>
	protected static string Next() {
		Assert.True(DialogManager.GetInstance().IsInConversation());
		string line = DialogManager.GetInstance().quickDialogUI.dialogText.text;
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

	protected static void AssertWon() {
		Assert.True(Logged("You win!"));
		Assert.True(SceneManagement.GetInstance().IsStarAchieved("win"));
	}
}
