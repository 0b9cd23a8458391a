/*
 * Applies this level's buttonColor to the shared heli control HUD at start.
 */
using UnityEngine;

public class MultiplayerLevelUpperWorldOnly : MonoBehaviour
{
    public Color buttonColor;

    private void Start()
    {
        StandardHeliControlHUDController.GetInstance().SetButtonColor(buttonColor);
    }
}
