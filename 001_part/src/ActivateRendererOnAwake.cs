/*
 * Switches on this object's Renderer when the component wakes.
 */
using UnityEngine;

public class ActivateRendererOnAwake : MonoBehaviour
{
    void Awake ()
    {
        GetComponent<Renderer> ().enabled = true;
    }
}
