/*
 * Animates a looping 60-sprite waveform on a scene object named Waveform while the speech audio
 * source plays, and hides it otherwise. The object is looked up on each scene load and, while it
 * is missing, again on each Update until 100 lookups have failed. The static attempt counter is
 * shared by all instances and reset on every scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//TTS "Waveform"绘制者
public class DrawWaveform : MonoBehaviour 
{
	private const int numberOfFrames = 60;

	private float currentFrameInterval = 1.0f / 60.0f;	// 60 FPS
	private float currentFrameTimer = 0.0f;

	private GameObject waveform;
	private Image waveformImage;

	private float updateTime = 0.05f;
	private float updateTimer;

	private Sprite[] waveformSprites;
	private int currentFrame;

	private AudioSource source;

	private static bool waveformValid;
	private static int getWaveformAttempts = 0;

	private void Start() 
	{
		waveformSprites = new Sprite[numberOfFrames];
		
		for(int i = 0; i < numberOfFrames; i++)
		{
			// Loads frames waveform_00 to waveform_59, using two-digit indices.
			Sprite _sprite = Resources.Load<Sprite>("GUI/Waveform/waveform_" + i.ToString("00"));
			waveformSprites[i] = _sprite;
		}

		source = SoundManager.Instance.GetSpeechAudioSource();

		if(BuildID.IsMobileBuild())
		{
			updateTime = 0.1f;
		}
	}

	bool GetWaveform()
	{
		waveform = GameObject.Find("Waveform");

		if(waveform != null)
		{
			waveformImage = waveform.GetComponent<Image>();
		}
		else
		{
			getWaveformAttempts++;
		}

		waveformValid = waveform != null;

		return waveformValid;
	}

	public void OnEnable()
	{
		// Paired with the removal in OnDisable, so a disabled instance stops reacting to scene
		// loads.
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	public void OnDisable()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		getWaveformAttempts = 0;
		GetWaveform();
	}

	public void Update()
	{
		if(source != null && waveform != null)
		{
			updateTimer += Time.deltaTime;
			if(updateTimer > updateTime)
			{
				updateTimer = 0.0f;
			}
		}
		
		//用波形画画
		if(waveform != null && waveformImage != null)
		{
			if(source.isPlaying)
			{
				if(!waveformImage.enabled)
				{
					waveformImage.enabled = true;
				}
			
				currentFrameTimer += Time.deltaTime;
				// Advances at most one frame per Update, roughly every 1/60 second.
				if(currentFrameTimer > currentFrameInterval)
				{
					currentFrameTimer = 0.0f;

					currentFrame++;
					// Wraps after the last frame, so frame 59 is followed by frame 0.
					if(currentFrame >= numberOfFrames)
					{
						currentFrame -= numberOfFrames;
					}

					waveformImage.sprite = waveformSprites[currentFrame];
				}
			}
			else
			{
				waveformImage.enabled = false;
			}
		}
		else
		{
			if(getWaveformAttempts < 100)
			{
				GetWaveform();
			}
		}

	}
}
