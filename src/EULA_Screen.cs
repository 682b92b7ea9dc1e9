using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the EULA and the disclaimer to a member who has not agreed to them; agreeing records both
/// on the server and goes on to where the login would have gone.
/// </summary>
public class EULA_Screen : MonoBehaviour
{
	public GameObject localCanvas;
	public TextMeshProUGUI eulaText;
	public TextMeshProUGUI disclaimerText;

	void Start()
	{
		StartCoroutine(MCP.GetEULADisclaimerData(GetEULADisclaimerDataSuccess, GetEULADisclaimerDataFailed, 0));
	}

	private void GetEULADisclaimerDataSuccess()
	{
		eulaText.text = MCP.appEULADisclaimerData.eulaText;
		disclaimerText.text = MCP.appEULADisclaimerData.disclaimerText;
	}

	private void RetryGetEULADisclaimerData(Action success)
	{
		GetEULADisclaimerDataFailed(0, success);
	}

	private void GetEULADisclaimerDataFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			MCP.CreateErrorPopup<Action>(RetryGetEULADisclaimerData, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetEULADisclaimerData(success, GetEULADisclaimerDataFailed, _retryNumber));
	}

	/// <summary>
	/// The agree button: records the EULA, then the disclaimer, each by the version shown.
	/// </summary>
	public void Agree()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

		StartCoroutine(MCP.EULAagreed(EULAagreedSuccess, EULAagreedFailed, MCP.appEULADisclaimerData.eulaVersion, 0));
	}

	private void EULAagreedSuccess()
	{
		MCP.userInfo.eulaAgreed = true;
		StartCoroutine(MCP.DisclaimerAgreed(DisclaimerAgreedSuccess, DisclaimerAgreedFailed, MCP.appEULADisclaimerData.disclaimerVersion, 0));
	}

	private void RetryEULAagreed(string version, Action success)
	{
		EULAagreedFailed(0, version, success);
	}

	private void EULAagreedFailed(int _retryNumber, string version, Action success)
	{
		if (_retryNumber > 3)
		{
			MCP.CreateErrorPopup<string, Action>(RetryEULAagreed, version, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.EULAagreed(success, EULAagreedFailed, version, _retryNumber));
	}

	/// <summary>
	/// With both agreed, the member goes on as the login would have taken them: to onboarding or home.
	/// </summary>
	private void DisclaimerAgreedSuccess()
	{
		MCP.userInfo.disclaimerAgreed = true;

		int tutorialStep = 0;
		int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out tutorialStep);
		StartCoroutine(SolriVioUtility.LoadMenu(SolriVioUtility.ShouldLoadOnboarding(tutorialStep) ? "OnboardingChecklist" : "HomeScreen", false, false, true, false, string.Empty));
	}

	private void RetryDisclaimerAgreed(string version, Action success)
	{
		DisclaimerAgreedFailed(0, version, success);
	}

	private void DisclaimerAgreedFailed(int _retryNumber, string version, Action success)
	{
		if (_retryNumber > 3)
		{
			MCP.CreateErrorPopup<string, Action>(RetryDisclaimerAgreed, version, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.DisclaimerAgreed(success, DisclaimerAgreedFailed, version, _retryNumber));
	}
}
