/*
 * Plays the control screens' sounds: the trim's middle tick, the turn tick and the camera shutter,
 * each through its own AudioSource. The clips are art the scene sets; the manager is kept across
 * scenes, and Instance creates it when there is none.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	private static AudioManager instance;
	public static AudioManager Instance
	{
		get
		{
			if (!instance)
			{
				new GameObject("AudioManager").AddComponent<AudioManager>();
			}
			return instance;
		}
	}

	public AudioClip middleClip;
	public AudioClip turnClip;
	public AudioClip shutterClip;

	private AudioSource middleSource;
	private AudioSource turnSource;
	private AudioSource shutterSource;

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		middleSource = AddSource(middleClip);
		turnSource = AddSource(turnClip);
		shutterSource = AddSource(shutterClip);
	}

	private AudioSource AddSource(AudioClip clip)
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		return source;
	}

	public void PlayMiddle()
	{
		middleSource.Play();
	}

	public void PlayTurn()
	{
		turnSource.Play();
	}

	public void PlayShutter()
	{
		shutterSource.Play();
	}
}
