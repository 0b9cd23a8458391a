/*
 * Coordinates the end of a networked round. Server-side entry points, such as a goat delivery or a
 * player losing all lives, lead to OnGameOver, which runs only once per instance. It marks the
 * scene and the multiplayer layer as over, schedules the next level on a dedicated server and
 * sends RpcOnGameOver to clients. Each client then compares its local player's team with the
 * winner, either granting the level's unlocks, saving and showing the win modal, or showing the
 * lose modal. Both outcomes are recorded for campaign level selection and analytics.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Analytics.Experimental;

public class GamePlayManagement : NetworkBehaviour {

    private static GamePlayManagement instance;

    public int startingPlayerLives = 3;
    public UnityEngine.Events.UnityEvent OnThisPlayerWonClient;
    public UnityEngine.Events.UnityEvent OnThisPlayerLostClient;

    public Transform greenWonCameraTransform;
    public Transform redWonCameraTransform;

    bool gameOver;

    void Awake() {
        // The most recently awakened instance becomes the one that GetInstance returns.
        instance = this;
    }

    public static GamePlayManagement GetInstance() {
        return instance;
    }

    [Server]
    public void OnGoatDelivered() {
        Debug.Log("OnGoatDelivered");

        // Ends the round as OnGameOver does, with team 1 as the winner and under the same latch,
        // so whichever ends the round first wins and later calls do nothing.
        OnGameOver(1);
	}

    [Server]
    public void OnPlayerLostAllLives(HelicopterController player) {
        // Passes the player to any component on this GameObject that has a handler of that name;
        // nothing happens when none exists.
        SendMessage("GamePlayManagement_OnPlayerLostAllLives", player, SendMessageOptions.DontRequireReceiver);
	}

    [Server]
    public void OnGameOver(int winningTeam, bool notifyClients = true) {
        // Latch: only the first call on this instance does anything, whichever path ends the
        // round.
        if (gameOver) {
            return;
        }
        gameOver = true;
        SceneManagement sceneManagement = SceneManagement.GetInstance();
        sceneManagement.SetGameOver();

        MultiplayerManagement.GetInstance().NotifyOfGameOver();

        // Only a dedicated server (a server without a local client) outside single-player mode
        // moves on by itself, eight seconds after the round ends.
        if (!MultiplayerManagement.GetInstance().IsSinglePlayerMode() && isServer && !isClient) {
            Debug.Log("Server proceeding to next level...");
            StartCoroutine(_GoToNextLevelSoon());
        }

        // Passing false ends the round on the server only, and this call does not tell the
        // clients.
        if (notifyClients) {
            RpcOnGameOver(winningTeam);
        }
    }

    IEnumerator _GoToNextLevelSoon() {
        yield return new WaitForSeconds(8.0f);
        MultiplayerManagement.GetInstance().GoToNextLevel();
    }

    [Server]
    public bool IsGameOver() {
        return gameOver;
    }

    [ClientRpc]
    public void RpcImmediatelyOnGameOver(int winningTeam) {
        // Team 1 points the main camera at the green winner view, and any other value points it at
        // the red one. A missing transform leaves the camera as it is.
        if (winningTeam == 1) {
            if (greenWonCameraTransform != null) {
                SceneManagement sceneManagement = SceneManagement.GetInstance();
                sceneManagement.GetMainCameraSimpleFollow().FollowObject(greenWonCameraTransform.gameObject);
            }
        } else {
            if (redWonCameraTransform != null) {
                SceneManagement sceneManagement = SceneManagement.GetInstance();
                sceneManagement.GetMainCameraSimpleFollow().FollowObject(redWonCameraTransform.gameObject);
            }
        }
    }

    [ClientRpc]
    public void RpcOnGameOver(int winningTeam) {
        SceneManagement sceneManagement = SceneManagement.GetInstance();
        sceneManagement.SetGameOver();

        SceneInfo currentSceneInfo = GameManagement.GetInstance().GetCurrentSceneInfo();

        HelicopterController localPlayer = sceneManagement.localPlayer;
        // Stops the local player before any modal or dialog appears.
        localPlayer.Move(Vector3.zero, 0);

        // Every client runs this with the same winningTeam, so each one decides win or loss from
        // its own local player's team.
        if (localPlayer.entityStats.team == winningTeam) {
            Debug.Log("You win!");

            // Ends any running dialog before starting the end-of-round one.
            DialogManager.GetInstance().OnEndDialog();
            DialogManager.GetInstance().PlayFromBeginning("onWinOverModal");

            SceneManagement.GetInstance().GiveGenericStarsOnWin();

            // Proccess unlockables for winner
            SendMessage("GamePlayManagement_OnWin", SendMessageOptions.DontRequireReceiver);
            OnThisPlayerWonClient.Invoke();

            List<ShipInfo> shipInfosUnlocked = new List<ShipInfo>();
            // For each ID the scene unlocks, unknown IDs are logged and skipped, and IDs that are
            // already unlocked are skipped. New IDs are appended to the unlocked list, removed
            // from the seen list and collected for the win modal. For example, an unlock list of
            // {4, 7} with 4 already unlocked adds only 7. The next three loops apply the same
            // steps to blasters, rockets and bombs.
            foreach(int shipID in currentSceneInfo.unlockShipIDsOnCompletion) {
                ShipInfo shipInfoUnlocked = GameManagement.GetInstance().GetShipInfo(shipID);
                if (shipInfoUnlocked == null) {
                    Debug.LogError ("Could not get shipInfo for shipID=" + shipID);
                    continue;
                }
                if (GameManagement.GetInstance().savedData.shipIDsUnlocked.Contains (shipID)) {
                    continue;
                }
                GameManagement.GetInstance().savedData.shipIDsUnlocked.AddLast(shipID);
                // LinkedList.Find returns the first node that holds the value, so only one
                // occurrence is removed.
                var node = GameManagement.GetInstance().savedData.shipIDsSeen.Find (shipID);
                if (node != null) {
                    GameManagement.GetInstance().savedData.shipIDsSeen.Remove (node);
                }
                shipInfosUnlocked.Add(shipInfoUnlocked);
            }
            List<BlasterInfo> blasterInfosUnlocked = new List<BlasterInfo>();
            foreach(int blasterID in currentSceneInfo.unlockBlasterIDsOnCompletion) {
                BlasterInfo blasterInfoUnlocked = GameManagement.GetInstance().GetBlasterInfo(blasterID);
                if (blasterInfoUnlocked == null) {
                    Debug.LogError ("Could not get blasterInfo for blasterID=" + blasterID);
                    continue;
                }
                if (GameManagement.GetInstance().savedData.blasterIDsUnlocked.Contains (blasterID)) {
                    continue;
                }
                GameManagement.GetInstance().savedData.blasterIDsUnlocked.AddLast(blasterID);
                var node = GameManagement.GetInstance().savedData.blasterIDsSeen.Find (blasterID);
                if (node != null) {
                    GameManagement.GetInstance().savedData.blasterIDsSeen.Remove (node);
                }
                blasterInfosUnlocked.Add(blasterInfoUnlocked);
            }
            List<RocketInfo> rocketInfosUnlocked = new List<RocketInfo>();
            foreach(int rocketID in currentSceneInfo.unlockRocketIDsOnCompletion) {
                RocketInfo rocketInfoUnlocked = GameManagement.GetInstance().GetRocketInfo(rocketID);
                if (rocketInfoUnlocked == null) {
                    Debug.LogError ("Could not get rocketInfo for rocketID=" + rocketID);
                    continue;
                }
                if (GameManagement.GetInstance().savedData.rocketIDsUnlocked.Contains (rocketID)) {
                    continue;
                }
                GameManagement.GetInstance().savedData.rocketIDsUnlocked.AddLast(rocketID);
                var node = GameManagement.GetInstance().savedData.rocketIDsSeen.Find (rocketID);
                if (node != null) {
                    GameManagement.GetInstance().savedData.rocketIDsSeen.Remove (node);
                }
                rocketInfosUnlocked.Add(rocketInfoUnlocked);
            }
            List<BombInfo> bombInfosUnlocked = new List<BombInfo>();
            foreach(int bombID in currentSceneInfo.unlockBombIDsOnCompletion) {
                BombInfo bombInfoUnlocked = GameManagement.GetInstance().GetBombInfo(bombID);
                if (bombInfoUnlocked == null) {
                    Debug.LogError ("Could not get bombInfo for bombID=" + bombID);
                    continue;
                }
                if (GameManagement.GetInstance().savedData.bombIDsUnlocked.Contains (bombID)) {
                    continue;
                }
                GameManagement.GetInstance().savedData.bombIDsUnlocked.AddLast(bombID);
                var node = GameManagement.GetInstance().savedData.bombIDsSeen.Find (bombID);
                if (node != null) {
                    GameManagement.GetInstance().savedData.bombIDsSeen.Remove (node);
                }
                bombInfosUnlocked.Add(bombInfoUnlocked);
            }

            // A single save after all four categories stores the new unlocks and the seen-list
            // changes together.
            GameManagement.GetInstance().savedData.Save();

            sceneManagement.ShowWinModal(winningTeam, shipInfosUnlocked, blasterInfosUnlocked, rocketInfosUnlocked, bombInfosUnlocked);

            // The campaign state is optional; when present, it records the outcome and the scene
            // name.
            if (CampaignLevelSelectionState.GetInstance() != null) {
                CampaignLevelSelectionState.GetInstance().justWon = true;
                CampaignLevelSelectionState.GetInstance().justLost = false;
                CampaignLevelSelectionState.GetInstance().justPlayingScene = currentSceneInfo.sceneName;
            }

            AnalyticsEvent.LevelComplete (currentSceneInfo.sceneName);
        } else {
            Debug.Log("You lost!");
            // Losing grants no unlocks and does not save. It only shows the modal, plays the
            // dialog, raises the events and records the campaign and analytics outcome.
            SceneManagement.GetInstance().ShowLoseModal(winningTeam);

            DialogManager.GetInstance().OnEndDialog();
            DialogManager.GetInstance().PlayFromBeginning("onLoseOverModal");

            SendMessage("GamePlayManagement_OnLose", SendMessageOptions.DontRequireReceiver);
            OnThisPlayerLostClient.Invoke();

            if (CampaignLevelSelectionState.GetInstance() != null) {
                CampaignLevelSelectionState.GetInstance().justWon = false;
                CampaignLevelSelectionState.GetInstance().justLost = true;
                CampaignLevelSelectionState.GetInstance().justPlayingScene = currentSceneInfo.sceneName;
            }

            AnalyticsEvent.LevelFail (currentSceneInfo.sceneName);
        }
    }

    [Server]
    public void ServerDistributeNotification(string text) {
        // Every client shows the text as a notification for four seconds.
        RpcDistributeNotification(text);
    }

    [ClientRpc]
    void RpcDistributeNotification(string text) {
        GameManagement.GetInstance().ShowNotification(text, 4.0f);
    }
	
}
