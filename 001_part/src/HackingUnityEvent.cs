using System;
using UnityEngine.Events;

// Inspector-wired event raised on the server with the hacking engineer and the station it hacks.
[Serializable]
public class HackingUnityEvent : UnityEvent<npc_engineer, EngineerStation> {
}
