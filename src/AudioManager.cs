using UnityEngine;

// Plays the game's sounds, unless sound is turned off in the settings
public class AudioManager : MonoBehaviour
{
	public enum Clip { Click, SelectDie, RollDice, FiveOfAKind, SelectCategory }

	// Static instance of this script
	public static AudioManager Instance { get; private set; }

	[SerializeField]
	private AudioSource mAudioSource;
	// One clip for each Clip, in the same order
	[SerializeField]
	private AudioClip[] mClips;


	void Awake()
	{
		Instance = this;
	}


	public void PlaySound(Clip clip)
	{
		if (UserSettings.SoundEnabled)
			mAudioSource.PlayOneShot(mClips[(int)clip]);
	}
}
