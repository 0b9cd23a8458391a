/*
 * Plays the first conversation on Start when one is assigned, and activates a second conversation
 * object when the power generator is destroyed.
 */
using UnityEngine;
using TMPro;
using DarkTonic.MasterAudio;

public class Level1Management : MonoBehaviour
{
    public CharacterQuickDialogManager conversation1;
    public GameObject conversation2;

    // Use this for initialization
    void Awake()
    {

    }

    void Start()
    {
        // Unity's object truth test skips this when no conversation is assigned.
        if (conversation1)
        {
            conversation1.gameObject.SetActive(true);
            conversation1.PlayFromBeginning();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPowerGeneratorDestroyed()
    {
        conversation2.SetActive(true);
    }
}
