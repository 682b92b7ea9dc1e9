/*
 * Animates an Image's fill between 15 and 100 percent at 100 units per second, pausing half a
 * second at each end before it reverses direction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FillSpinner : MonoBehaviour {
	private float fillSpeed = 100.0f;
	private float currentFill = 100;
	private float fillMax = 100;
	private float fillMin = 15;
	private float changeInterval = 0.5f;
	
	public bool ignore;
	
	/// <summary>
	/// Starts false, so the spinner first empties from full.
	/// </summary>
	bool isFilling;
	bool isChanging;
	float changeTimer;
	
	private Image image;

	// Use this for initialization
	void Start () {
		image = GetComponent<Image>();
		// Unless ignore is set, the spinner turns dark grey when any loaded scene is named
		// Login_Screen.
		if(!ignore) {
			for(int i = 0; i < SceneManager.sceneCount; i++){
				if(SceneManager.GetSceneAt(i).name == "Login_Screen") {
					GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyDark, 1.0f);
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(isChanging) {
			changeTimer += Time.deltaTime;
			
			if(changeTimer >= changeInterval) {
				isChanging = false;
				changeTimer = 0;
				isFilling = !isFilling;
			}
		} else if (isFilling) {
			currentFill += fillSpeed * Time.deltaTime;
			
			if(currentFill >= fillMax) {
				isChanging = true;
			}
		} else {
			currentFill -= fillSpeed * Time.deltaTime;
			
			if(currentFill <= fillMin) {
				isChanging = true;
			}
		}
		
		// fillAmount takes values from 0 to 1, so the 0..100 value is divided by 100; for example,
		// 15 gives 0.15.
		image.fillAmount = currentFill/100;
	}
}
