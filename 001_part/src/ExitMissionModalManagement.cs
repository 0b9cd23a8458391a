/*
 * Button handler asking SceneManagement to exit the mission, passing null.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitMissionModalManagement : MonoBehaviour
{

    public void OnExitMission()
    {
        SceneManagement.GetInstance().ExitMission(null);
    }
}
