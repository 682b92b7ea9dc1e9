/*
 * Drives a countdown display built from child objects named Background, Foreground and Text. Start
 * calls InitTimer to find and colour them, StartTimer sets the duration, and Update counts down,
 * shrinking the foreground fill and printing the time left. At zero the timer pauses and marks
 * itself finished. InitTimer must run before StartTimer, because it assigns the image and text
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Timer : MonoBehaviour 
{
	private bool paused = true;
	private bool showing = true;
	private TextMeshProUGUI text;
	private Image foreground;
	private Image background;

	private bool finished = false;
	private float timeMax;
	private float currentTime;

	private int dpToShow;

	// Use this for initialization
	void Start () 
	{
		InitTimer(new Color(1.0f, 0.4117647f, 0.4117647f, 1.0f), Color.grey);
	}

	public void InitTimer(Color color, Color bgColor)
	{
		GameObject bg = transform.Find("Background").gameObject;
		GameObject fg = transform.Find("Foreground").gameObject;
		GameObject t = transform.Find("Text").gameObject;

		this.background = bg.GetComponent<Image>();
		this.foreground = fg.GetComponent<Image>();
		this.text = t.GetComponent<TextMeshProUGUI>();

		this.background.color = bgColor;
		this.text.color = color;
		this.foreground.color = color;

		this.paused = true;
		this.showing = true;

		this.finished = false;

		SetShowTimer(this.showing);
	}

	private void TimerFinished()
	{
		this.finished = true;
		this.paused = true;

		this.currentTime = 0;
	}

	// Update is called once per frame
	void Update () 
	{
		if(!this.paused)
		{
			this.currentTime -= Time.deltaTime;

			// Fill fraction: with timeMax 10 and 2.5 seconds left the fill is 0.25. With a timeMax
			// of 0, the first negative remaining time divides to negative infinity, which still
			// ends the timer.
			float dec = this.currentTime/this.timeMax;
			if(dec <= 0)
			{
				this.TimerFinished();
				dec = 0;
			}

			this.foreground.fillAmount = dec;
			// "F" plus the decimal count builds the format, so 1 decimal place gives "F1" and
			// shows 2.5.
			this.text.text = this.currentTime.ToString("F" + this.dpToShow);
			SetShowTimer(this.showing);
		}
	}

	public void StartTimer(float _time, int _decimalPoints)
	{
		this.timeMax = _time;
		this.currentTime = this.timeMax;
		this.dpToShow = _decimalPoints;

		this.foreground.fillAmount = 1;
		this.text.text = this.currentTime.ToString("F" + this.dpToShow);

		this.finished = false;
		this.paused = false;
	}

	public void StartTimer(int _time)
	{
		this.StartTimer((float)_time, 0);
	}

	public void SetShowTimer(bool _showTimer)
	{
		this.showing = _showTimer;
		if(this.showing)
		{
			this.foreground.enabled = true;
			this.background.enabled = true;
			this.text.enabled = true;
		}
		else
		{
			this.foreground.enabled = false;
			this.background.enabled = false;
			this.text.enabled = false;
		}
	}

	public void PauseTimer(bool _pause)
	{
		this.paused = _pause;
	}

	public void TogglePauseTimer()
	{
		this.paused = !this.paused;
	}

	public bool IsPaused()
	{
		return this.paused;
	}

	public bool IsFinished()
	{
		return this.finished;
	}
}
