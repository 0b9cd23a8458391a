// Stand-in for Dark Tonic's MasterAudio: no audio device, each sound or playlist call is written to the log and sounds are kept in `played`.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class MasterAudio : MonoBehaviour {
		// Stand-in's own: "group" or "group/variation" of every sound played, in order; cleared on EngineHost.Reset.
		public static readonly List<string> played = new List<string>();

		static MasterAudio() {
			EngineHost.ResetHooks += () => played.Clear();
		}

		static PlaySoundResult Play(string call, string sType, string variationName, string where) {
			string key = variationName == null ? sType : sType + "/" + variationName;
			played.Add(key);
			Debug.Log("[Audio] " + call + " " + key + where);
			return new PlaySoundResult { SoundPlayed = true, ActingVariation = new SoundGroupVariation(sType, variationName) };
		}

		/// <summary>
		/// Volume, pitch, delay and both flags are ignored here, while MasterAudio applies them to
		/// the variation it plays.
		/// </summary>
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false) {
			return Play("PlaySound", sType, variationName, "");
		}

		public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			return Play("PlaySound", sType, variationName, "").SoundPlayed;
		}

		/// <summary>
		/// The transform only names the log line here; MasterAudio would play the sound positioned
		/// at it.
		/// </summary>
		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false) {
			return Play("PlaySound3D", sType, variationName, " at " + (sourceTrans == null ? "null" : sourceTrans.name));
		}

		public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			return Play("PlaySound3D", sType, variationName, " at " + (sourceTrans == null ? "null" : sourceTrans.name)).SoundPlayed;
		}

		public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			return Play("PlaySound3D", sType, variationName, " at " + sourcePosition).SoundPlayed;
		}

		public static void TriggerPlaylistClip(string playlistControllerName, string clipName) {
			Debug.Log("[Audio] TriggerPlaylistClip " + playlistControllerName + "/" + clipName);
		}

		public static void FadePlaylistToVolume(string playlistControllerName, float targetVolume, float fadeTime) {
			Debug.Log("[Audio] FadePlaylistToVolume " + playlistControllerName + " " + targetVolume + " over " + fadeTime + "s");
		}

		public static void StopPlaylist(string playlistControllerName) {
			Debug.Log("[Audio] StopPlaylist " + playlistControllerName);
		}

		public static void StartPlaylist(string playlistControllerName, string playlistName) {
			Debug.Log("[Audio] StartPlaylist " + playlistControllerName + "/" + playlistName);
		}
	}
}
