// Stand-in for MasterAudio's PlaySoundResult: what a PlaySound call started.
namespace DarkTonic.MasterAudio {
	public class PlaySoundResult {
		public bool SoundPlayed;
		public SoundGroupVariation ActingVariation;
	}
}
