/*
 * Holds, as a serializable record, an avatar's resource name, display name and description.
 */
using System;

[Serializable]
public class AvatarInfo {
	public string avatarResourceName;
	public string avatarName;
	public string avatarDescription;
}
