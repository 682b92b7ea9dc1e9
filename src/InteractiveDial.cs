/*
 * Turns a radial fill image into a percentage dial that can be dragged, typed into or animated.
 * InitDial looks up named children and caches the dial centre. A pointer press then either opens
 * the number field (near the centre) or starts drag tracking, which Update turns each frame into a
 * clockwise angle from the top and passes to SetDialValue. Typed values are checked in
 * OnInputFieldValueChanged and either animated in by LerpValue or rejected with NegativeShake. The
 * interactable flag gates pointer input; opening the number field and both coroutines clear it,
 * and the coroutines set it back when they finish.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InteractiveDial : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	private bool enableDirectValueEdit;
	private GameObject addNewGoalGameObject;

	private GameObject foregroundDial;
	private Image foregroundImage;
	private Image backgroundImage;
	private Vector3 cachedPosition;

	private GameObject textValue;
	private TextMeshProUGUI textValueText;
	private GameObject inputField;

	/// <summary>
	/// Cleared when the number field opens and by both coroutines, each of which restores it when
	/// it ends.
	/// </summary>
	private bool interactable = true;

	private Transform centreTrans;

	private bool isInit;

	private void Start()
	{
		if (!isInit)
		{
			InitDial();
		}
	}
	
	public void InitDial()
	{
		addNewGoalGameObject = transform.Find("AddNewGoal").gameObject;
		inputField = transform.Find("NumberInputField").gameObject;

		foregroundDial = transform.Find("Foreground").gameObject;
		foregroundImage = foregroundDial.GetComponent<Image>();
		backgroundImage = transform.Find("Background").GetComponent<Image>();
		// The centre is captured once in world space, so drag angles and the edit hit test stay
		// tied to this position even if the dial later moves.
		centerDialPosition = foregroundDial.transform.position;
		// One world unit above the centre: the zero mark that drag angles are measured from.
		topDialPosition = centerDialPosition + Vector2.up;
		textValue = transform.Find("TextSingle").gameObject;
		textValueText = textValue.GetComponent<TextMeshProUGUI>();
		// Shows the fill set in the scene before any value is applied, e.g. 0.4 gives "40%".
		textValueText.text = (foregroundImage.fillAmount * 100).ToString("F0") + "%";
		
		centreTrans = transform.Find("Centre");
		isClickedDown = false;
		if (dotAnimatingWithRing && centreTrans != null)
		{
			centreTrans.Find("Dot").GetComponent<Image>().color = transform.Find("Foreground").GetComponent<Image>().color;
		}
		isInit = true;
	}

	public bool dotAnimatingWithRing;
	/// <summary>
	/// LerpValue and NegativeShake share lerpTimer and lerpDuration, and each overwrites them when
	/// it starts.
	/// </summary>
	private float lerpTimer;
	private float lerpDuration;
	/// <summary>
	/// True from a drag-starting pointer down until pointer up; it drives the angle tracking in
	/// Update.
	/// </summary>
	private bool isClickedDown;
	private Vector2 topDialPosition;
	private Vector2 centerDialPosition;
	private void Update()
	{
		if (isClickedDown)
		{
			float mousePosScreenSpace = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
			bool otherSide = false;
			float offsetVal = 0;
			if (mousePosScreenSpace < centerDialPosition.x)
			{
				otherSide = true;
				offsetVal = 180;
			}
			Vector3 currentMouseGenerated = new Vector3(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y, 0);
			// Vector2.Angle is unsigned (0 to 180), so it can't tell the right half from the left
			// on its own.
			float positionToTouchAngle = Vector2.Angle(GenerateVector(topDialPosition, centerDialPosition), GenerateVector(currentMouseGenerated, centerDialPosition));
			
			if (otherSide)
			{
				// The left half is mirrored into 180 to 360 so the angle runs clockwise from the
				// top: a pointer straight left gives 180 - 90 + 180 = 270, i.e. 75%.
				positionToTouchAngle = 180 - positionToTouchAngle + offsetVal;
			}

			float percentageAngle = positionToTouchAngle / 360f;
			float val = percentageAngle * 100;
			// Values apply when the pointer stays on the same half, or on the first drag frame.
			// Crossing halves near the top (previous value above 95 or below 5) pins the dial at
			// 100 or 0 and keeps the old half recorded, so it doesn't jump from 99% to 1%.
			// Crossing near the bottom only records the new half and value.
			if (prevAngleAdjust == otherSide || justEntered)
			{
				SetDialValue(val);
				prevAngleAdjust = otherSide;
				prevAngle = val;
			}
			else
			{
				if (prevAngle > 95)
				{
					SetDialValue(100);
				}
				else if (prevAngle < 5)
				{
					SetDialValue(0);
				}
				else
				{
					prevAngleAdjust = otherSide;
					prevAngle = val;
				}
			}
			if (dotAnimatingWithRing && centreTrans != null)
			{
				centreTrans.Find("Dot").GetComponent<Image>().color = transform.Find("Foreground").GetComponent<Image>().color;
				// Rotates the centre clockwise in step with the fill, e.g. fill 0.25 gives -90
				// degrees.
				centreTrans.localRotation = Quaternion.Euler(new Vector3(0,0,-0-foregroundImage.fillAmount*360));	
			}
			
			justEntered = false;
		}
		
		// When the dial sits three levels under an object named GoalPopup, its background is
		// recoloured every frame.
		if (transform.parent.parent.parent != null)
		{
			if (transform.parent.parent.parent.name == "GoalPopup")
			{
				backgroundImage.color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyLight,1f);
			}
		}
	}

	private float dialVal;

	/// <summary>
	/// Stores the value unclamped and maps 0 to 100 onto fill 0 to 1, e.g. 37.6 gives fill 0.376
	/// and text "38%". It also hides the AddNewGoal prompt.
	/// </summary>
	public void SetDialValue(float dialValue)
	{
		dialVal = dialValue;
		if (!isInit)
		{
			InitDial();
		}

		addNewGoalGameObject.SetActive(false);
		textValue.SetActive(true);
		foregroundImage.fillAmount = dialValue / 100;
		textValueText.text = dialValue.ToString("F0") + "%";
		if (dotAnimatingWithRing && centreTrans != null)
		{
			centreTrans.Find("Dot").GetComponent<Image>().color = transform.Find("Foreground").GetComponent<Image>().color;
			centreTrans.localRotation = Quaternion.Euler(new Vector3(0,0,-0-foregroundImage.fillAmount*360));	
		}
	}

	public int GetDialValueInt()
	{
		return Mathf.RoundToInt(dialVal);
	}

	public float GetDialValueFloat()
	{
		return dialVal;
	}

	/// <summary>
	/// Placeholder mode: shows the AddNewGoal prompt, empties the fill and hides the dot, leaving
	/// the stored value unchanged.
	/// </summary>
	public void SetDialValue(string dialValue)
	{
		Debug.LogWarning("SET DIAL TEXT: " + dialValue);
		if (!isInit)
		{
			InitDial();
		}

		addNewGoalGameObject.SetActive(true);
		textValue.SetActive(false);
		foregroundImage.fillAmount = 0;
		textValueText.text = dialValue;
		if (dotAnimatingWithRing && centreTrans != null)
		{
			centreTrans.Find("Dot").GetComponent<Image>().color = Color.clear;
			centreTrans.localRotation = Quaternion.Euler(new Vector3(0,0,-0-foregroundImage.fillAmount*360));	
		}
	}

	public void Reset()
	{
		inputField.SetActive(false);
		textValue.SetActive(true);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (interactable == false)
			return;
		// topDialPosition minus up is the centre. With direct edit enabled, a press within 0.5
		// world units of it opens number entry; any other press starts a drag.
		Vector3 inputPosition = new Vector3(Camera.main.ScreenToWorldPoint(eventData.position).x, Camera.main.ScreenToWorldPoint(eventData.position).y, 0);
		Vector3 distanceBetweenInputAndTopMark = GenerateVector(inputPosition, topDialPosition - Vector2.up);
		if (enableDirectValueEdit && distanceBetweenInputAndTopMark.magnitude < 0.5f)
		{
			interactable = false;
			inputField.SetActive(true);
			textValue.SetActive(false);
			inputField.transform.Find("Text Area/Text").GetComponent<TextMeshProUGUI>().text = GetDialValueInt().ToString();
		}
		else
		{
			Debug.DrawLine(inputPosition, topDialPosition - new Vector2(0,1), Color.red, 50);
			Debug.DrawLine(topDialPosition, topDialPosition - new Vector2(0,1), Color.red, 50);
			isClickedDown = true;
			// Lets the first drag frame set the value even if the recorded half differs.
			justEntered = true;
		}
	}

	private bool justEntered;
	private float prevAngle;
	private bool prevAngleAdjust;
	
	public void OnInputFieldValueChanged(string s)
	{
		float prevValue = dialVal;
		float newValue = dialVal;
		// Reads the field's display text rather than the argument, trimming zero-width spaces that
		// TextMeshPro can add so that parsing succeeds.
		TextMeshProUGUI valueField = inputField.transform.Find("Text Area/Text").GetComponent<TextMeshProUGUI>();
		string valueText = valueField.text.Trim('\u200B');

		if (float.TryParse(valueText, out newValue) == false)
		{
			Debug.LogWarning("COULDN'T SET DIAL VALUE FROM NUMBER INPUT: " + valueText);
			return;
		}

		// An out-of-range entry puts the current value back in the field and shakes the dial
		// instead of changing it.
		if (newValue < 0 || newValue > 100)
		{
			newValue = dialVal;
			Debug.LogWarning("INVALID VALUE!");
			valueField.SetText(GetDialValueInt().ToString());
			if (enableDirectValueEdit)
			{
				inputField.GetComponent<TMP_InputField>().text = GetDialValueInt().ToString();
				inputField.SetActive(false);
			}

			textValue.SetActive(true);
			StartCoroutine(NegativeShake());
		}
		else
		{
			if (enableDirectValueEdit)
			{
				inputField.SetActive(false);
			}

			textValue.SetActive(true);
			// Animates from the current value, e.g. 20 to 80 over one second.
			StartCoroutine(LerpValue(prevValue, newValue));
		}
	}

	private System.Collections.IEnumerator NegativeShake()
	{
		interactable = false;
		lerpDuration = 0.25f;
		lerpTimer = Time.time;
		cachedPosition = transform.localPosition;
		Debug.LogWarning("start position: " + cachedPosition.ToString());
		while (true)
		{
			yield return null;
			// Runs for 0.25 s, jittering the local position by up to 2 units per axis each frame,
			// then restores it.
			if ((Time.time - lerpTimer) / lerpDuration > 1f)
				break;
			transform.localPosition = cachedPosition + new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), 0);
		}

		transform.localPosition = cachedPosition;
		Debug.LogWarning("end position: " + transform.localPosition.ToString());
		interactable = true;
	}

	public void StartLerp(float startVal, float endVal)
	{
		StartCoroutine(LerpValue(startVal, endVal));
	}

	public void OnDisable()
	{
		Debug.LogWarning("DIAL DISABLED");
	}

	private System.Collections.IEnumerator LerpValue(float startVal, float endVal)
	{
		interactable = false;
		lerpDuration = 1;
		lerpTimer = Time.time;
		float percentageComplete = 0;
		while (true)
		{
			yield return null;
			// Fraction of the one-second duration that has passed; SmoothStep eases the value in
			// and out. Because the loop breaks before applying a fraction above 1, the exact end
			// value is set after it.
			percentageComplete = (Time.time - lerpTimer) / lerpDuration;
			if (percentageComplete > 1f)
				break;
			float val = Mathf.SmoothStep(startVal, endVal, percentageComplete);
			SetDialValue(val);
		}

		SetDialValue(endVal);
		interactable = true;
	}

	public void SetInteractable(bool val)
	{
		interactable = val;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (interactable == false)
			return;
		isClickedDown = false;
	}

	public Vector3 GenerateVector(Vector3 v1, Vector3 v2)
	{
		return v1 - v2;
	}
}
