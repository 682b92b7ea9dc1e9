/*
 * Shows the past week and today as day tiles whose ticks, crosses and faces come from a weekly
 * activity-date list, and when arriving from a session it can also play an XP level animation.
 * Start loads the level-tier sprites, hides every tile and requests the data. The success callback
 * fills the tiles and sets finishedCollectingData. Update then uses that flag and an elapsed timer
 * to fade the tiles in, pop their status icons and reveal the buttons. When the static
 * fromSessions flag is set and rewards are enabled, Update starts AnimateLevelTier once, and that
 * coroutine ends by showing the popup's dismiss button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;

public class WeeklyCommitmentScreen : MonoBehaviour
{
	public GameObject localCanvas;
	public GameObject daysContainer;
	/// <summary>
	/// Past-day tiles ordered oldest first: the success callback fills them from the end, so the
	/// last element shows yesterday and element 0 shows dayElements.Length days ago.
	/// </summary>
	public GameObject[] dayElements;
	public GameObject todayElement;
	public GameObject continueButton;
	public GameObject shareButton;
	/// <summary>
	/// Shown while the weekly request is in flight; hidden on success or once retries run out and
	/// the error popup appears.
	/// </summary>
	public GameObject waitingPopup;

	//XP Level Popup Properties
	public GameObject levelCounter;
	public GameObject xpLevelPopup;
	/// <summary>
	/// These private popup parts are resolved by child name in Start, so renaming children in the
	/// popup prefab breaks those Find calls.
	/// </summary>
	private Transform xpLevelBackground;
	private GameObject xpLevelUpText;
	private TextMeshProUGUI xpLevelTitle;
	private GameObject xpLevelTextPanel;
	private TextMeshProUGUI xpLevelText;
	private Transform xpLevelStreakPanel;
	private TextMeshProUGUI xpLevelStreakBonusText;
	private TextMeshProUGUI xpLevelRemainingText;

	//Assets to be set in inspector
	public AudioClip chime1;
	public AudioClip chime2;
	public AudioClip levelUp;
	public AudioClip accumulation;
	public AudioClip swoosh;
	public Sprite tick;
	public Sprite cross;
	public Sprite greyedOutTick;
	/// <summary>
	/// Keyed by level index 0 to 40 and filled in Start; for app types other than the three checked
	/// there it stays empty.
	/// </summary>
	public Dictionary<int, Sprite> levelSprites;

	/// <summary>
	/// Seconds accumulated by Update only after finishedCollectingData is set; it selects the fade
	/// phase (below 1), the icon pop phase (1 to 1.5) and the reveal phase (above 1.5).
	/// </summary>
	private float time;
	/// <summary>
	/// Compared against the sentinel "NOT_SET_YET" before the share button is shown.
	/// </summary>
	private string facebookCommitmentURL = "";
	private bool finishedCollectingData;
	/// <summary>
	/// Stops Update from starting the level counter or the non-rewards button reveal more than
	/// once, since the reveal phase runs on every frame after 1.5 seconds.
	/// </summary>
	private bool finishedStartingLevelCounter;
	private float levelCounterVal;

	/// <summary>
	/// Static, so it is read from whatever other code set before this screen loaded; GoToHomeScreen
	/// resets it to false.
	/// </summary>
	public static bool fromSessions;

	private void Start ()
	{
		//Init
		time = 0f;
		// The popup children must exist under "Background" with these exact names, otherwise the
		// later GetComponent calls fail on a null transform.
		xpLevelBackground = xpLevelPopup.transform.Find( "Background" );
		xpLevelTitle = xpLevelBackground.Find( "Title" ).GetComponent<TextMeshProUGUI >( );
		xpLevelUpText = xpLevelBackground.Find( "LevelUpText" ).gameObject;
		xpLevelTextPanel = xpLevelBackground.Find( "XPTextPanel" ).gameObject;
		xpLevelText = xpLevelTextPanel.transform.Find( "XPText" ).GetComponent<TextMeshProUGUI>( );
		xpLevelStreakPanel = xpLevelPopup.transform.Find( "Background" ).Find( "OblavanStreakBonusTextPanel" );
		xpLevelStreakBonusText = xpLevelStreakPanel.Find( "OblavanStreakBonusText" ).GetComponent<TextMeshProUGUI>( );
		xpLevelRemainingText = xpLevelBackground.Find( "RemainingText" ).GetComponent<TextMeshProUGUI>( );
		levelSprites = new Dictionary <int , Sprite>( );
		// Index i becomes the level key; the app type picks the sprite folder, and other app types
		// add nothing.
		for ( int i = 0; i < 41; i++ )
		{
			if ( SolriVioUtility.GetAppType( MCP.appType ) == SolriVioUtility.AppType.OBLAVAN_JUNIOR )
			{
				// Two-digit padding for the file name: i = 7 gives "07" and i = 12 gives "12".
				levelSprites.Add( i , Resources.Load<Sprite>( "GUI/LevelTiers/Junior/xp-monsters-level-" + ( i <= 9 ? "0" : "" ) + ( i ).ToString( ) ) );
			}
			else if ( SolriVioUtility.GetAppType( MCP.appType ) == SolriVioUtility.AppType.OBLAVAN_ADULT || SolriVioUtility.GetAppType( MCP.appType ) == SolriVioUtility.AppType.OBLAVAN_YOUTH )
			{
				string endingPath = SolriVioUtility.GetAppType( MCP.appType ) == SolriVioUtility.AppType.OBLAVAN_ADULT ? "Adult" : "Youth";
				levelSprites.Add( i , Resources.Load<Sprite>( "GUI/LevelTiers/" + endingPath + "/xp-levels-" + ( i <= 9 ? "0" : "" ) + ( i ).ToString( ) ) );
			}
		}

		//Set day elements alphas etc to 0
		Image[] dayElementsChildImages = daysContainer.GetComponentsInChildren<Image>( );

		// Status icons are hidden by zero scale rather than alpha because Update later grows their
		// scale; every other image is set to alpha 0 so the first phase can fade it in.
		foreach ( Image image in dayElementsChildImages )
		{
			if ( image.transform.name.Contains( "Status" ) )
			{
				image.transform.localScale = new Vector3( 0f , 0f , 0f );
			}
			else
			{
				image.color = new Color( image.color.r , image.color.g , image.color.b , 0f );
			}
		}

		TextMeshProUGUI[] dayElementTextChildComponents = daysContainer.GetComponentsInChildren<TextMeshProUGUI>( );

		foreach ( TextMeshProUGUI text in dayElementTextChildComponents )
		{
			text.color = new Color( text.color.r , text.color.g , text.color.b , 0f );
		}

		// The link id is suffixed per app type; the result is checked later only against
		// "NOT_SET_YET".
		facebookCommitmentURL = MCP.GetAppLinkByID( "facebookShareCommitmentURL" + SolriVioUtility.GetAppTypeLinkPostfix( ) );

		// Badge collection is refreshed only when rewards exist and the screen was reached from a
		// session.
		if ( SolriVioUtility.ShouldHaveRewardsFunctionality( ) && fromSessions )
		{
			StartCoroutine( MCP.UpdateBadgeCollection( null , null , localCanvas , "" , 0 ) );
		}

		waitingPopup.SetActive( true );
		// Passes the failure handler with retry count 0 and the trim flag true; the handler's own
		// signature carries these values back into later retries.
		StartCoroutine( MCP.GetWeeklyCommitmentData( GetWeeklyCommitmentDataSuccess , GetWeeklyCommitmentDataFailed , 0 , true ) );
	}

	private void Update ()
	{
		if ( finishedCollectingData )
		{
			// Using smoothDeltaTime makes the phases ease over frame spikes instead of jumping.
			time += Time.smoothDeltaTime;

			// Phase one: alpha tracks time, so at time 0.4 ordinary images and text sit at 0.4
			// while "Lighten" images sit at half of that, 0.2.
			if ( time < 1f )
			{
				Image[] dayElementsChildImages = daysContainer.GetComponentsInChildren<Image>( );

				foreach ( Image image in dayElementsChildImages )
				{
					if ( !image.transform.name.Contains( "Lighten" ) )
					{
						image.color = new Color( image.color.r , image.color.g , image.color.b , time );
					}

					if ( image.transform.name.Contains( "Lighten" ) )
					{
						image.color = new Color( image.color.r , image.color.g , image.color.b , time / 2f );
					}
				}

				TextMeshProUGUI[] dayElementTextChildComponents = daysContainer.GetComponentsInChildren<TextMeshProUGUI>( );

				foreach ( TextMeshProUGUI text in dayElementTextChildComponents )
				{
					text.color = new Color( text.color.r , text.color.g , text.color.b , time );
				}
			}
			else if ( time >= 1f && time < 1.5f )
			{
				// Phase two pins alphas to their final values (Lighten at 0.5) and grows Status
				// icons linearly, so time 1.25 gives scale (1.25 - 1) / 0.5 = 0.5.
				Image[] dayElementsChildImages = daysContainer.GetComponentsInChildren<Image>( );

				foreach ( Image image in dayElementsChildImages )
				{
					if ( image.transform.name.Contains( "Status" ) )
					{
						image.transform.localScale = new Vector3( ( time - 1f ) / 0.5f , ( time - 1f ) / 0.5f , ( time - 1f ) / 0.5f );
					}
					else if ( image.transform.name.Contains( "Lighten" ) )
					{
						image.color = new Color( image.color.r , image.color.g , image.color.b , 0.5f );
					}
					else
					{
						image.color = new Color( image.color.r , image.color.g , image.color.b , 1f );
					}
				}

				TextMeshProUGUI[] dayElementTextChildComponents = daysContainer.GetComponentsInChildren<TextMeshProUGUI>( );

				foreach ( TextMeshProUGUI text in dayElementTextChildComponents )
				{
					text.color = new Color( text.color.r , text.color.g , text.color.b , 1f );
				}
			}
			else if ( time > 1.5f )
			{
				// Without a session, the buttons appear as soon as the tiles finish; with one,
				// they wait for the rewards popup to be dismissed or for the non-rewards branch
				// below.
				if ( !fromSessions )
				{
					continueButton.SetActive( true );

					// Sharing is offered only after more than 7 course days and when the share
					// link resolved to something other than the sentinel.
					if ( MCP.daysOnCourseVanity > 7 && facebookCommitmentURL != "NOT_SET_YET" )
					{
						shareButton.SetActive( true );
					}
				}

				Image[] dayElementsChildImages = daysContainer.GetComponentsInChildren<Image>( );

				foreach ( Image image in dayElementsChildImages )
				{
					// The last phase-two frame usually stops short of 1, so Status icons are
					// snapped to full scale here.
					if ( image.transform.name.Contains( "Status" ) && image.transform.localScale != Vector3.one )
					{
						image.transform.localScale = new Vector3( 1f , 1f , 1f );
					}
				}

				if ( !finishedStartingLevelCounter && fromSessions && SolriVioUtility.ShouldHaveRewardsFunctionality( ) )
				{
					finishedStartingLevelCounter = true;
					// Start position as a fraction of the pre-session boundary, for example 30
					// progress of a 100 boundary gives 0.3.
					levelCounterVal = ( MCP.experienceData.experienceProgressBeforeSession / MCP.experienceData.boundaryBeforeSession );
					float moveToVal = 0f;
					if ( MCP.experienceData.currentLevel != MCP.experienceData.levelBeforeSession )
					{
						// A level change adds 1 so the bar travels past the end and wraps: a new
						// level with 20 of a 200 boundary gives 1.1.
						moveToVal = 1 + ( MCP.experienceData.currentExperienceProgress / MCP.experienceData.currentLevelBoundary );
					}
					else
					{
						moveToVal = ( MCP.experienceData.currentExperienceProgress / MCP.experienceData.currentLevelBoundary );
					}
					xpLevelTitle.text = MCP.Text( "badges_xplevel_text01" ) + " " + MCP.experienceData.levelBeforeSession.ToString( );
					StartCoroutine( AnimateLevelTier( levelCounterVal , levelCounterVal , moveToVal ) );
					// The top level has no next boundary, so total experience is shown instead of
					// what remains.
					if ( MCP.experienceData.levelBeforeSession != ( MCP.experienceData.noOfLevels - 1 ) )
					{
						SetXPRemainingText( MCP.experienceData.boundaryBeforeSession - MCP.experienceData.experienceProgressBeforeSession );
					}
					else
					{
						SetXPTotalText( );
					}
					xpLevelPopup.SetActive( true );
				}
				else if ( !finishedStartingLevelCounter && fromSessions && !SolriVioUtility.ShouldHaveRewardsFunctionality( ) )
				{
					// Without rewards there is no popup to dismiss, so the buttons are revealed
					// here directly.
					finishedStartingLevelCounter = true;
					continueButton.SetActive( true );

					if ( MCP.daysOnCourseVanity > 7 && facebookCommitmentURL != "NOT_SET_YET" )
					{
						shareButton.SetActive( true );
					}
				}
			}
		}
	}

	/// <summary>
	/// valueChanged is the bar's current fraction and moveFrom its starting point, both the
	/// pre-session fraction; moveTo may exceed 1 when a level was gained. The coroutine shows the
	/// earned XP, an optional streak bonus, then sweeps the fraction, handling one level wrap on
	/// the way.
	/// </summary>
	private IEnumerator AnimateLevelTier( float valueChanged , float moveFrom , float moveTo )
	{
		// Looks up the old level's sprite; a level outside 0 to 40 or an unpopulated dictionary
		// makes this lookup throw.
		levelCounter.GetComponent<Image>( ).sprite = levelSprites[ MCP.experienceData.levelBeforeSession ];
		yield return new WaitForSeconds( 0.6f );
		yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 0f , 1.20f , 3 ) );
		yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 1.2f , 1.45f , 3 ) );
		if ( MCP.experienceData.currentLevel != ( MCP.experienceData.noOfLevels - 1 ) )
		{
			SetXPRemainingText( MCP.experienceData.boundaryBeforeSession - MCP.experienceData.experienceProgressBeforeSession );
		}

		// A streak bonus above 1 shows the base XP first, then the multiplier, then the multiplied
		// total.
		if ( MCP.experienceRewardData.oblavanStreakBonus > 1f )
		{
			StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 1.45f , 1.2f , 3 ) );
			SoundManager.Instance.PlaySound( chime1 , "sfx" , 1f , 1f );
			// Divides out the bonus to show the pre-bonus figure: 30 awarded with a 1.5 bonus
			// shows 30 / 1.5 * 2 = 40.
			yield return StartCoroutine( SetXPText( MCP.experienceRewardData.experienceAwardedForExercise / MCP.experienceRewardData.oblavanStreakBonus * 2f ) );

			SoundManager.Instance.PlaySound( chime1 , "sfx" , 1f , 1f );
			yield return StartCoroutine( SetBonusText( MCP.experienceRewardData.oblavanStreakBonus ) );
			yield return new WaitForSeconds( 2f );
			SoundManager.Instance.PlaySound( swoosh , "sfx" , 1f , 1f );
			// Slides the bonus panel to the right edge of the XP text panel, one panel width past
			// its position.
			yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectPosition( xpLevelStreakPanel.gameObject , xpLevelStreakPanel.localPosition , xpLevelTextPanel.transform.localPosition + new Vector3( xpLevelTextPanel.GetComponent<RectTransform>( ).rect.width , 0f , 0f ) , 1 ) );
			SoundManager.Instance.PlaySound( chime2 , "sfx" , 1f , 1f );

			ClearBonusText( );
			// Shows the full figure without the pop-in, 30 * 2 = 60 in the example above, while
			// the panel pulses separately.
			StartCoroutine( SetXPText( MCP.experienceRewardData.experienceAwardedForExercise * 2f , false ) );
			yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( xpLevelTextPanel , 1f , 1.2f , 4f ) );
			yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( xpLevelTextPanel , 1.2f , 1f , 4f ) );
			yield return new WaitForSeconds( 0.25f );
		}
		else
		{
			StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 1.45f , 1.2f , 3 ) );
			SoundManager.Instance.PlaySound( chime1 , "sfx" , 1f , 1f );
			yield return StartCoroutine( SetXPText( MCP.experienceRewardData.experienceAwardedForExercise / MCP.experienceRewardData.oblavanStreakBonus * 2f ) );
			yield return new WaitForSeconds( 2f );
		}

		if ( MCP.experienceData.levelBeforeSession != ( MCP.experienceData.noOfLevels - 1 ) )
		{
			float timer = 0f;
			float start = moveFrom;
			float boundaryToUse = MCP.experienceData.boundaryBeforeSession;
			// If the start fraction already equals the target, the sweep loop is skipped entirely.
			bool isNear = Mathf.Approximately( valueChanged , moveTo );
			while ( !isNear )
			{
				timer += Time.smoothDeltaTime;
				// Tests the value from the previous frame; once it passes 1, the sweep restarts
				// from 0 toward moveTo minus 1, against the new level's boundary, after the
				// level-up effects.
				if ( valueChanged > 1 )
				{
					start = 0f;
					timer = 0f;
					moveTo--;

					boundaryToUse = MCP.experienceData.currentLevelBoundary;
					xpLevelUpText.SetActive( true );
					xpLevelTitle.text = MCP.Text( "badges_xplevel_text01" ) + " " + MCP.experienceData.currentLevel.ToString( );
					SoundManager.Instance.PlaySound( levelUp , "sfx" , 1f , 1f );
					yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 1.2f , 1.5f , 5 ) );
					levelCounter.GetComponent<Image>( ).sprite = levelSprites[ MCP.experienceData.currentLevel ];
					yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 1.5f , 1.2f , 3 ) );
				}
				// SmoothStep clamps its third argument to 1, so once timer passes 1 the value sits
				// exactly at moveTo.
				valueChanged = Mathf.SmoothStep( start , moveTo , timer );

				// Restarts the looping accumulation sound whenever it has stopped, for as long as
				// the sweep runs.
				if ( !SoundManager.Instance.IsSoundPlaying( accumulation ) )
				{
					SoundManager.Instance.PlaySound( accumulation , "sfx" , 1f , 1f );
				}

				if ( Mathf.Approximately( boundaryToUse , MCP.experienceData.currentLevelBoundary ) && MCP.experienceData.currentLevel == ( MCP.experienceData.noOfLevels - 1 ) )
				{
					SetXPTotalText( );
				}
				else
				{
					// Remaining XP shrinks with the fraction, capped at 1: 0.3 against a 100
					// boundary shows 70, and any value above 1 shows 0.
					SetXPRemainingText( ( 1f - ( ( valueChanged > 1 ) ? 1 : valueChanged ) ) * boundaryToUse );
				}

				// Each sweep lasts a little over one second of smoothed time; a level wrap resets
				// the timer and gives a second sweep.
				isNear = timer > 1f;

				yield return null;
			}

			valueChanged = moveTo;
			SoundManager.Instance.StopSound( accumulation );
			if ( Mathf.Approximately( boundaryToUse , MCP.experienceData.currentLevelBoundary ) && MCP.experienceData.currentLevel == ( MCP.experienceData.noOfLevels - 1 ) )
			{
				SetXPTotalText( );
			}
			else
			{
				SetXPRemainingText( MCP.experienceData.currentLevelBoundary - MCP.experienceData.currentExperienceProgress );
			}

			//Add a break in here for visual effect
			if ( MCP.experienceData.currentExperienceProgress == 0f && xpLevelPopup.transform.Find( "Background" ).Find( "Title" ).GetComponent<TextMeshProUGUI>( ).text != ( MCP.Text( "badges_xplevel_text01" ) + " " + MCP.experienceData.currentLevel.ToString( ) ) )
			{
				// Reached when progress after the session is exactly 0 and the title still shows
				// an older level: then moveTo was exactly 1, the value never exceeded 1, and the
				// wrap branch above never applied the level-up, so it is applied here instead.
				boundaryToUse = MCP.experienceData.currentLevelBoundary;
				xpLevelUpText.SetActive( true );
				xpLevelTitle.text = MCP.Text( "badges_xplevel_text01" ) + " " + MCP.experienceData.currentLevel.ToString( );

				levelCounter.GetComponent<Image>( ).sprite = levelSprites[ MCP.experienceData.currentLevel ];
				if ( MCP.experienceData.currentLevel != ( MCP.experienceData.noOfLevels - 1 ) )
				{
					SetXPRemainingText( boundaryToUse );
				}
				else
				{
					SetXPTotalText( );
				}

				SoundManager.Instance.PlaySound( levelUp , "sfx" , 1f , 1f );
				yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 1.2f , 1.5f , 5 ) );
				yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( levelCounter , 1.5f , 1.2f , 3 ) );
			}
		}
		else
		{
			// At the top level before the session there is nothing to sweep, so only the total is
			// shown, followed by a pause.
			SetXPTotalText( );
			yield return new WaitForSeconds( 2.5f );
		}
		// Marks the counter done and exposes the dismiss button, which leads to
		// DismissXPLevelPopup.
		finishedStartingLevelCounter = true;
		xpLevelBackground.Find( "DismissButton" ).gameObject.SetActive( true );

		//Clear XP text
		ClearXPText( );
	}

	/// <summary>
	/// XP is truncated, not rounded: 37.9 shows as "+ 37". When animate is false the panel appears
	/// at whatever scale it already has.
	/// </summary>
	private IEnumerator SetXPText( float xp , bool animate = true )
	{
		xpLevelTextPanel.SetActive( true );
		xpLevelText.text = "+ " + ( ( int ) xp ).ToString( ) + " " + MCP.Text( "badges_xplevel_text03" );
		if ( animate )
		{
			yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( xpLevelTextPanel , 0f , 1f , 2 , true ) );
		}
	}

	private void ClearXPText( )
	{
		xpLevelTextPanel.SetActive( false );
		xpLevelText.text = string.Empty;
	}

	private IEnumerator SetBonusText( float oblavanStreakBonus )
	{
		xpLevelStreakPanel.gameObject.SetActive( true );
		// The multiplier uses the float's default formatting, so 1.5 reads "x1.5" and 2 reads
		// "x2".
		xpLevelStreakBonusText.text = "x" + oblavanStreakBonus.ToString( ) + " \n" + MCP.Text( "badges_xplevel_text04" );
		yield return StartCoroutine( AnimateHelper.SmoothStepGameObjectScale( xpLevelStreakPanel.gameObject , 0f , 1f , 2 , true ) );
	}

	private void ClearBonusText( )
	{
		xpLevelStreakPanel.gameObject.SetActive( false );
		xpLevelStreakBonusText.text = "";
	}

	private void SetXPRemainingText( float remainingXP )
	{
		// Cast to int truncates, so 69.8 remaining shows as 69.
		xpLevelRemainingText.text = MCP.Text( "badges_xplevel_text02" ).ToUpper( ) + " " + ( ( int ) remainingXP ).ToString( );
	}

	private void ClearXPRemainingText( )
	{
		xpLevelRemainingText.text = "";
	}

	private void SetXPTotalText( )
	{
		xpLevelRemainingText.text = MCP.Text( "badges_xplevel_text07" ).ToUpper( ) + " " + MCP.experienceData.totalExperience.ToString( );
	}

	private void ClearXPTotalText( )
	{
		xpLevelRemainingText.text = "";
	}

	/// <summary>
	/// Parses the JSON, fills each past tile from the oldest backwards, fills today, then unhides
	/// the container and sets finishedCollectingData so Update starts animating.
	/// </summary>
	private void GetWeeklyCommitmentDataSuccess ( string data )
	{
		WeeklyData weeklyData = JsonMapper.ToObject<WeeklyData>( data );
		DateTime dateTimeNow = DateTime.Now;
		bool maintenanceCourseIsOn = SolriVioUtility.IsUserOnMaintenance( );

		for ( int i = 0 ; i < dayElements.Length ; i++ )
		{
			// Reverse index: with 6 tiles, i = 0 fills dayElements[5] with yesterday and i = 5
			// fills dayElements[0] with six days ago.
			GameObject dayElement = dayElements[ dayElements.Length - 1 - i ];
			DateTime dayToCheckIfDone = dateTimeNow.AddDays( ( i + 1 ) * -1 );
			dayElement.transform.GetComponentInChildren<TextMeshProUGUI>( ).text = GetLocalisedDayOfTheWeekForDisplay( dayToCheckIfDone );
			// Counts entries in the list whose calendar date matches this day; the thresholds
			// below read that count.
			int datesOccurence = GetDateOccurence( dayToCheckIfDone , weeklyData.dates );

			// The "NO_DATE" sentinel means there is no activity at all, so every past day is
			// greyed out as not applicable.
			if ( weeklyData.firstActivityDate == "NO_DATE" )
			{
				ChangeDayElements( dayElement , SessionDone.NotApplicable , SessionDone.NotApplicable , maintenanceCourseIsOn );
			}
			else if ( DateTime.Parse( weeklyData.firstActivityDate ) >= dateTimeNow.AddDays( ( i + 1 ) * -1 ) )
			{
				// The cutoff keeps the current time of day, so a first activity date parsed at
				// midnight marks only strictly earlier calendar days as not applicable.
				ChangeDayElements( dayElement , SessionDone.NotApplicable , SessionDone.NotApplicable , maintenanceCourseIsOn );
			}
			else if ( datesOccurence >= 0 && datesOccurence < 2 )
			{
				// Thresholds on the count: 0 or 1 entries mark both indicators missed, 2 or 3 mark
				// the first done and the second missed, 4 or more mark both done.
				ChangeDayElements( dayElement , SessionDone.Missed , SessionDone.Missed , maintenanceCourseIsOn );
			}
			else if ( datesOccurence < 4 && datesOccurence >= 2 )
			{
				ChangeDayElements( dayElement , SessionDone.Done , SessionDone.Missed , maintenanceCourseIsOn );
			}
			else if ( datesOccurence >= 4 )
			{
				ChangeDayElements( dayElement , SessionDone.Done , SessionDone.Done , maintenanceCourseIsOn );
			}
		}

		//Today's element
		int todayOccurence = GetDateOccurence( dateTimeNow.Date , weeklyData.dates );

		// Today uses the same thresholds, but unfinished indicators read as pending rather than
		// missed.
		todayElement.transform.GetComponentInChildren<TextMeshProUGUI>( ).text = GetLocalisedDayOfTheWeekForDisplay( dateTimeNow );
		if ( todayOccurence >= 0 && todayOccurence < 2 )
		{
			ChangeDayElements( todayElement , SessionDone.WillBeDoneSoon , SessionDone.WillBeDoneSoon , maintenanceCourseIsOn );
		}
		else if ( todayOccurence < 4 && todayOccurence >= 2 )
		{
			ChangeDayElements( todayElement , SessionDone.Done , SessionDone.WillBeDoneSoon , maintenanceCourseIsOn );
		}
		else if ( todayOccurence >= 4 )
		{
			ChangeDayElements( todayElement , SessionDone.Done , SessionDone.Done , maintenanceCourseIsOn );
		}
		else
		{
			ChangeDayElements( todayElement , SessionDone.WillBeDoneSoon , SessionDone.WillBeDoneSoon , maintenanceCourseIsOn );
		}

		// Order matters: the data must be in place before finishedCollectingData lets Update start
		// the fade.
		daysContainer.SetActive( true );
		waitingPopup.SetActive( false );
		finishedCollectingData = true;
	}

	/// <summary>
	/// Entry point for the error popup's retry; it restarts the count at 0 and keeps the original
	/// trim flag and success callback.
	/// </summary>
	public void RetryGetWeeklyCommitmentData ( bool retryTrimExtraDates, Action<string> success )
	{
		waitingPopup.SetActive( true );
		GetWeeklyCommitmentDataFailed( 0 , retryTrimExtraDates , success );
	}

	private void GetWeeklyCommitmentDataFailed ( int _retryNumber, bool trimExtraDates, Action<string> success )
	{
		// Below 3 the request is reissued with the count it reported; at 3 or more the error is
		// logged and the manual retry popup replaces the waiting popup.
		if ( _retryNumber < 3 )
		{
			StartCoroutine( MCP.GetWeeklyCommitmentData( success , GetWeeklyCommitmentDataFailed , _retryNumber , trimExtraDates ) );
		}
		else
		{
			MCP.Log( "Error in getting weekly commitment data (ticks, crosses etc)" , MCP.LogType.ERROR );
			MCP.CreateErrorPopup<bool, Action<string>>( RetryGetWeeklyCommitmentData , trimExtraDates, success , localCanvas );
			waitingPopup.SetActive( false );
		}
	}

	/// <summary>
	/// Sets both indicators, the face and the circle colours for one tile. In maintenance mode only
	/// s1 decides the face and only the third indicator, a copy of the first, is shown.
	/// </summary>
	private void ChangeDayElements( GameObject dayElement , SessionDone s1 , SessionDone s2 , bool maintenanceCourseIsOn )
	{
		// The text colour is given alpha 0 so Update's fade-in can bring it up from invisible.
		dayElement.transform.Find( "DayText" ).GetComponent<TextMeshProUGUI>( ).color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Black , 0f );

		Transform SessionIndicatorOne = dayElement.transform.Find( "SessionStatusOne" );
		Transform SessionIndicatorTwo = dayElement.transform.Find( "SessionStatusTwo" );
		Transform SessionIndicatorThree = dayElement.transform.Find( "SessionStatusThree" );

		Image SessionIndicatorOneImage = SessionIndicatorOne.GetComponent<Image>( );
		Image SessionIndicatorTwoImage = SessionIndicatorTwo.GetComponent<Image>( );
		Image SessionIndicatorThreeImage = SessionIndicatorThree.GetComponent<Image>( );

		DayElementColourSessionStatus( SessionIndicatorOneImage , s1 );
		// The third indicator copies the first one's sprite and colour, so it must be assigned
		// after the first is styled.
		SessionIndicatorThreeImage.sprite = SessionIndicatorOneImage.sprite;
		SessionIndicatorThreeImage.color = SessionIndicatorOneImage.color;
		DayElementColourSessionStatus( SessionIndicatorTwoImage , s2 );

		GameObject happy;
		GameObject sad;
		GameObject missing;
		GameObject question;

		Image backCircle = dayElement.transform.Find( "BackCircle" ).GetComponent<Image>( );
		Image frontCircle = backCircle.transform.Find( "FrontCircle" ).GetComponent<Image>( );
		happy = frontCircle.transform.Find( "HappyFace" ).gameObject;
		sad = frontCircle.transform.Find( "SadFace" ).gameObject;
		missing = frontCircle.transform.Find( "MissingFace" ).gameObject;
		question = frontCircle.transform.Find( "QuestionMark" ).gameObject;
		Image topColorImage = dayElement.transform.Find( "TopColor" ).GetComponent<Image>( );

		// Done on every counted indicator gives the happy face; the later branches cover partial
		// (missing face), missed (sad face) and not applicable or pending (question mark), all
		// using alpha 0 so they fade in.
		if ( ( !maintenanceCourseIsOn && s1 == SessionDone.Done && s2 == SessionDone.Done ) || ( maintenanceCourseIsOn && s1 == SessionDone.Done ) )
		{
			backCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			frontCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			topColorImage.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			happy.SetActive( true );
			sad.SetActive( false );
			missing.SetActive( false );
			question.SetActive( false );
		}
		else if ( ( s1 == SessionDone.Done && s2 == SessionDone.Missed && !maintenanceCourseIsOn ) )
		{
			backCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Primary , 0f );
			frontCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Primary , 0f );
			topColorImage.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Primary , 0f );
			happy.SetActive( false );
			sad.SetActive( false );
			missing.SetActive( true );
			question.SetActive( false );
		}
		else if ( ( !maintenanceCourseIsOn && s1 == SessionDone.Missed && s2 == SessionDone.Missed ) || ( maintenanceCourseIsOn && s1 == SessionDone.Missed ) )
		{
			backCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.ExtraColor , 0f );
			frontCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.ExtraColor , 0f );
			topColorImage.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.ExtraColor , 0f );
			happy.SetActive( false );
			sad.SetActive( true );
			missing.SetActive( false );
			question.SetActive( false );
		}
		else if ( ( s1 == SessionDone.NotApplicable && s2 == SessionDone.NotApplicable ) || ( maintenanceCourseIsOn && s1 == SessionDone.NotApplicable ) )
		{
			backCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			frontCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			topColorImage.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			happy.SetActive( false );
			sad.SetActive( false );
			missing.SetActive( false );
			question.SetActive( true );
		}
		else if ( ( !maintenanceCourseIsOn && s1 == SessionDone.Done && s2 == SessionDone.WillBeDoneSoon ) )
		{
			backCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Primary , 0f );
			frontCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Primary , 0f );
			topColorImage.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Primary , 0f );
			happy.SetActive( false );
			sad.SetActive( false );
			missing.SetActive( true );
			question.SetActive( false );
		}
		else if ( ( !maintenanceCourseIsOn && s1 == SessionDone.WillBeDoneSoon && s2 == SessionDone.WillBeDoneSoon ) || ( maintenanceCourseIsOn && s1 == SessionDone.WillBeDoneSoon ) )
		{
			backCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			frontCircle.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			topColorImage.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 0f );
			happy.SetActive( false );
			sad.SetActive( false );
			missing.SetActive( false );
			question.SetActive( true );
		}

		// Shows indicators one and two normally, or only the copied third indicator in maintenance
		// mode.
		if ( maintenanceCourseIsOn )
		{
			//Maintenance course sessions are marked as complete immediately. So don't leave the first 3 SI icons as ticks.
			SessionIndicatorOne.gameObject.SetActive( false );
			SessionIndicatorTwo.gameObject.SetActive( false );
			SessionIndicatorThree.gameObject.SetActive( true );
		}
		else
		{
			//Set all session indicators active
			SessionIndicatorOne.gameObject.SetActive( true );
			SessionIndicatorTwo.gameObject.SetActive( true );
			SessionIndicatorThree.gameObject.SetActive( false );
		}
	}

	private void DayElementColourSessionStatus( Image sessionsStatus , SessionDone sessionsDoneData )
	{
		// NotApplicable and WillBeDoneSoon look identical here: the greyed tick in dark grey.
		switch ( sessionsDoneData )
		{
			case SessionDone.Done:
				sessionsStatus.sprite = tick;
				sessionsStatus.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.Secondary , 1f );
				break;
			case SessionDone.Missed:
				sessionsStatus.sprite = cross;
				sessionsStatus.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.ExtraColor , 1f );
				break;
			case SessionDone.NotApplicable:
				sessionsStatus.sprite = greyedOutTick;
				sessionsStatus.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.GreyDark , 1f );
				break;
			case SessionDone.WillBeDoneSoon:
				sessionsStatus.sprite = greyedOutTick;
				sessionsStatus.color = SolriVioUtility.SetColorFromColorType( ColourBank.ColourType.GreyDark , 1f );
				break;
		}
	}

	/// <summary>
	/// Returns how many strings in dates fall on the same calendar date as dateTime; each entry is
	/// parsed with DateTime.Parse, so an unparsable entry throws.
	/// </summary>
	private int GetDateOccurence( DateTime dateTime , List<string> dates )
	{
		int result = 0;
		for ( int i = 0 ; i < dates.Count ; i++ )
		{
			DateTime dateToCheck = dateTime.Date;
			if ( dateToCheck.Equals( DateTime.Parse( dates[ i ] ).Date ) )
			{
				result++;
			}
		}
		return result;
	}

	private string GetLocalisedDayOfTheWeekForDisplay( DateTime day )
	{
		// Today gets its own label; other days build the key from the lowercase day name, so
		// Monday reads "commitment_week_monday".
		string displayedDay = ( day.Date == DateTime.Now.Date ) ? MCP.Text( "commitment_week_today" ) : MCP.Text( "commitment_week_" + day.DayOfWeek.ToString( ).ToLower( ) );
		string displayedDate = SolriVioUtility.GetDateString( day );
		// TextMeshPro rich-text tags place the day name on a compressed first line and the date on
		// a smaller second line.
		return "<line-height=30%>\n" + displayedDay + "<line-height=80%><size=14>\n" + displayedDate;
	}

	public void GoToHomeScreen()
	{
		SoundManager.Instance.PlaySound( SoundManager.buttonClick , "sfx" , 1f , 1f );
		// Clears the static flag so the next visit to this screen behaves as if it were not
		// reached from a session.
		fromSessions = false;
		StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false, false, true, false, ""));
	}

	public void DismissXPLevelPopup()
	{
		// Does nothing unless reached from a session, since only then is the popup shown and the
		// buttons held back.
		if ( fromSessions )
		{
			SoundManager.Instance.PlaySound( SoundManager.buttonClick , "sfx" , 1f , 1f );

			continueButton.SetActive( true );

			if ( MCP.daysOnCourseVanity > 7 && facebookCommitmentURL != "NOT_SET_YET" )
			{
				shareButton.SetActive( true );
			}

			xpLevelPopup.SetActive( false );
		}
	}

	public void ZPInfoButton()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

		ZPInfoPopup.DisplayXPInfoPopup(localCanvas.transform);
	}

	/// <summary>
	/// Filled by LitJson field by field from the response; dates holds one string per recorded
	/// activity and firstActivityDate may be the sentinel "NO_DATE".
	/// </summary>
	public class WeeklyData
	{
		public List<string> dates;
		public string firstActivityDate;
	}

	/// <summary>
	/// Per-indicator state used both for the tick or cross sprite and for choosing the tile's face.
	/// </summary>
	public enum SessionDone
	{
		Done,
		Missed,
		NotApplicable,
		WillBeDoneSoon
	};
}
