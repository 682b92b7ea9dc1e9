/*
 * Runs a single-leg balance test in which the person holds each of four poses (left or right leg,
 * eyes open or closed) while a 30-second dial and spoken second counts run, then sends the
 * recorded times as JSON. Start reads InsightManager's screen index to choose demo, practice, main
 * or closing setup; if the camera or InsightManager is not ready yet, Update does this on a later
 * frame. Each frame, Update moves between a ready/go countdown, a running timer and a stopped
 * state in which the time can be nudged and confirmed. ToggleTimer starts and stops a trial, and
 * NextState stores its time and advances. After the fourth main trial the data is posted and, on
 * success, this scene unloads.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
using TMPro;
using UnityEngine.SceneManagement;

public class BalanceAssessment : MonoBehaviour, IInsightAssessment
{
    /// <summary>
    /// One row of the results JSON. Every field is a string, so the numbers are converted when the
    /// row is built.
    /// </summary>
    public class TrialData
    {
        public string trialNumber;
        public string trialType;
        public string leg;
        public string eyes;
        public string trialTime;

        public TrialData() { }

        /// <summary>
        /// Turns the trial number into text and rounds the time to two decimals, so 7.5f is stored
        /// as "7.50".
        /// </summary>
        public TrialData(int _trialNumber, string _trialType, string _leg, string _eyes, float _trialTime)
        {
            trialNumber = _trialNumber.ToString();
            trialType = _trialType;
            leg = _leg;
            eyes = _eyes;
            trialTime = _trialTime.ToString("F2");
        }
    }

    public TextMeshProUGUI timerTextObj;
    public Button decreaseButton;
    public Button increaseButton;
    public GameObject pauseButton;
    public GameObject nextButton;
    public Image eyeImageObj;
    public Image legImageObj;
    public TextMeshProUGUI instructionTextObj;
    public GameObject localCanvas;
    public SimpleDial timerObj;
    public GameObject roomObj;

    public Sprite eyeOpenSprite;
    public Sprite eyeClosedSprite;
    public Sprite legLeftSprite;
    public Sprite legRightSprite;
    public Sprite pauseSprite;
    public Sprite playSprite;

    /// <summary>
    /// The long beep marks "go" and the automatic stop at the time limit; the short beep marks
    /// "ready".
    /// </summary>
    private AudioClip intervalBeep;
    private AudioClip shortBeep;
    /// <summary>
    /// Spoken second counts, indexed by the second itself. Slot 0 is left empty, so index 1 holds
    /// the clip for one second and index 30 the last.
    /// </summary>
    private AudioClip[] numbers;

    /// <summary>
    /// Set once the results post starts. It blocks a second post, and Update then locks every
    /// button, the pause button included.
    /// </summary>
    private bool postedJson = false;

    /// <summary>
    /// Guards SetAnimation so the pose is set only once per countdown, even though Update calls it
    /// every frame.
    /// </summary>
    private bool animPlaying = false;
    /// <summary>
    /// Stays false until the camera and InsightManager are found. While it is false, Update only
    /// retries the setup and returns.
    /// </summary>
    private bool cameraLoaded = false;
    /// <summary>
    /// True during the practice trial. The first NextState clears it and moves to the main screen
    /// without advancing the trial index.
    /// </summary>
    private bool practiceBalance = true;

    /// <summary>
    /// These make the ready and go beeps play once per countdown. StartAnimTimer clears them for
    /// the next trial.
    /// </summary>
    private bool readyClipPlayed = false;
    private bool goClipPlayed = false;

    //BUTTON STUFF
    private bool stopped = true;
    /// <summary>
    /// Seconds held in the current trial. Update counts it up while the timer runs, and the plus
    /// and minus buttons step it once the timer stops. Together with the stopped flag above it,
    /// which starts true, it decides which buttons Update enables.
    /// </summary>
    private float currentTimer = 0f;
    /// <summary>
    /// Index of the current trial into balanceTimer. It is cast directly to ModelState, so trial
    /// order follows the enum order. A negative value disables the time and Next buttons.
    /// </summary>
    private int currentBalance = 0;

    /// <summary>
    /// One stored time per trial; -1 means no time recorded yet. A value above zero is what enables
    /// Next in the stopped state.
    /// </summary>
    private float[] balanceTimer = { -1f, -1f, -1f, -1f };

    /// <summary>
    /// InsightManager's own canvas. It is switched to screen-space overlay during trials and back
    /// to screen-space camera when they finish.
    /// </summary>
    private GameObject insightCanvas;

    //TIMER STUFF
    private int icurrentTimerLastUpdate = -1;
    /// <summary>
    /// Longest trial in seconds, matching the 30 spoken number clips.
    /// </summary>
    private float maxTimer = 30f;
    /// <summary>
    /// Starts above countdownInterval, so no countdown runs until ToggleTimer resets it to zero.
    /// </summary>
    private float countdownTimer = 4f;
    /// <summary>
    /// Length in seconds of the ready/go countdown before the dial starts.
    /// </summary>
    private float countdownInterval = 3f;

    //STATE STUFF
    private enum ModelState
    {
        LeftLegEyesOpen = 0,
        RightLegEyesOpen = 1,
        LeftLegEyesClosed = 2,
        RightLegEyesClosed = 3,
    }

    /// <summary>
    /// The practice trial keeps this right-leg, eyes-open pose; the main test resets it to left leg
    /// with eyes open.
    /// </summary>
    private ModelState modelState = ModelState.RightLegEyesOpen;

    //INSTRUCTIONALS
    private List<string> instructionList;

    // TESTING DATA STUFF
    public const bool use3DRoom = true;
    public const bool testGenerateTestData = true;
    /// <summary>
    /// Shape of the rows in the test resource. GenerateFakeData reads givenAnswer as a trial time.
    /// </summary>
    private struct TestData
    {
        public string trialNumber;
        public string givenAnswer;
        public string answerTime;
    }

    private List<TestData> testData;

    /// <summary>
    /// Attaches a camera setter to the local canvas, loads the clips and sets the avatar up for
    /// balance. If the camera and InsightManager already exist, it hands the local canvas to
    /// InsightManager and configures the current screen. Otherwise cameraLoaded stays false and
    /// Update finishes the setup later, except in editor testing without user info, where practice
    /// mode starts at once.
    /// </summary>
    void Start()
    {
        localCanvas.AddComponent<MainCameraSetter>();
        roomObj.SetActive(false);

        StartCoroutine(SolriVioUtility.Init());

        //SET NUMBER AUDIO FILES
        numbers = new AudioClip[31];
        // Loads insight_numbers_01 to insight_numbers_30; the "00" format pads single digits.
        // Reading asset on the request straight away waits for that load to finish.
        for (int i = 1; i < numbers.Length; i++)
        {
            numbers[i] = (AudioClip)Resources.LoadAsync("Audio/Numbers/insight_numbers_" + i.ToString("00")).asset;
        }

        //MAIN ASSESSMENT TEXT
        instructionList = new List<string>()
        {
            MCP.Text("insight_assessment03_instruction01_sidebartext"),
            MCP.Text("insight_assessment03_instruction02_sidebartext")
        };

        SelectAvatar();

        if (Camera.main != null)
        {

            if (InsightManager.Instance != null)
            {
                if (InsightManager.Instance != null)
                {
                    cameraLoaded = true;
           
                    InsightManager.Instance.SetInstructionText(
                        MCP.Text("insight_assessment03_instruction01_title"),
                        instructionList,
                        true,
                        null
                    );

                    InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment03_instruction01_title"));
                    InsightManager.Instance.SetBrainSkills(
                        true,
                        false,
                        false,
                        MCP.Text("insight_assessment03_bookend01_sidebartext"),
                        MCP.Text("insight_assessment03_instruction01_reference"),
                        MCP.Text("insight_assessment03_instruction01_reference_popbody"),
                        MCP.Text("insight_assessment03_instruction01_title")
                    );

                    InsightManager.Instance.SetLongTitleUnderline(false, false);

                    InsightManager.Instance.practiceCanvas = localCanvas;
                    InsightManager.Instance.mainCanvas = localCanvas;
                    // InsightManager's canvas is captured here for the render-mode switches in
                    // practice, in main and at the end.
                    insightCanvas = InsightManager.Instance.localCanvas;

                    // Screens 0 to 3 only show the demo, so the local panel is hidden. Screen 4 is
                    // practice, 5 the four main trials and 6 the closing screen.
                    switch (InsightManager.Instance.currentScreenIndex)
                    {
                        case 0: //INSTRUCTION
                        case 1: //INSTRUCTION
                        case 2: //INSTRUCTION
                        case 3: //SPLTFT or BALANCE ANIMATION
                            localCanvas.SetActive(false);
                            AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.BalanceDemo);
                            break;
                        // Practice and main both show the room and set InsightManager's canvas to
                        // overlay, so it draws over the room.
                        case 4: //BALANCE PRACTICE
                            AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

                            practiceBalance = true;
                            currentBalance = 0;

                            roomObj.SetActive(true);
                            insightCanvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                            break;
                        case 5: //BALANCE MAIN
                            AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

                            practiceBalance = false;
                            currentBalance = 0;
                            // Main trials start from trial 0, the left leg with eyes open.
                            modelState = ModelState.LeftLegEyesOpen;

                            roomObj.SetActive(true);
                            insightCanvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                            break;
                        // On the closing screen the avatar model and the local panel are hidden.
                        case 6: //BALANCE POSTSPLTFT
                            if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
                            {
                                // The avatar's Animator sits two children below AvatarController.
                                // Its parent object is what gets shown or hidden, here and
                                // throughout, and the clinician avatar is never toggled.
                                AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                            }
                            localCanvas.SetActive(false);
                            break;
                        default:
                            break;
                    }
                }
                else if (MCP.userInfo == null) //EDITOR FOR TESTING MINIGAMES
                {
                    cameraLoaded = true;

                    if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
                    {
                        AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
                    }

                    AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

                    practiceBalance = true;
                    currentBalance = 0;
                }
                else
                {
                    cameraLoaded = false;
                }
            }
            else if (MCP.userInfo == null) //EDITOR FOR TESTING MINIGAMES
            {
                cameraLoaded = true;

                if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
                {
                    AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
                }

                AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

                practiceBalance = true;
                currentBalance = 0;
            }
            else
            {
                cameraLoaded = false;
            }
        }
        else if (MCP.userInfo == null) //EDITOR FOR TESTING MINIGAMES
        {
            cameraLoaded = true;

            if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
            {
                AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
            }

            AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

            practiceBalance = true;
            currentBalance = 0;
        }
        else
        {
            cameraLoaded = false;
        }

        //STATE RELATED STUFF
        if (InsightManager.Instance.currentScreenIndex != 6) //EXCEPT SPLTFT BOOKEND
            SetTaskTextAndIcons();

        //ANYTIME
        nextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("insight_assessment03_mainassessment_botright");
        // Next stays disabled until a trial time has been recorded.
        nextButton.GetComponent<Button>().interactable = false;

        //SOUNDS
        intervalBeep = (AudioClip)Resources.LoadAsync("Audio/LongBeep").asset;
        shortBeep = (AudioClip)Resources.LoadAsync("Audio/ShortBeep").asset;
    }

    /// <summary>
    /// Switches the avatar's animation controller and display for the balance test before any pose
    /// is set.
    /// </summary>
    void SelectAvatar()
    {
        AvatarController.Instance.ChangeAnimationController('B', false);
        AvatarController.Instance.ShowHideForBalance(false);
    }

    /// <summary>
    /// Each frame this either completes the deferred setup or drives the trial through its states:
    /// locked, countdown, running or stopped.
    /// </summary>
    void Update()
    {
        if (!cameraLoaded)
        {
            if (Camera.main != null)
            {
                if (InsightManager.Instance != null)
                {
                    // Same setup as Start, reached on the first frame that both the camera and
                    // InsightManager exist. The avatar is hidden first and shown again only for
                    // practice and main.
                    cameraLoaded = true;

                    InsightManager.Instance.SetInstructionText(
                        MCP.Text("insight_assessment03_instruction01_title"),
                        instructionList,
                        true,
                        null
                    );

                    InsightManager.Instance.SetBrainSkills(
                        true,
                        false,
                        false,
                        MCP.Text("insight_assessment03_bookend01_sidebartext"),
                        MCP.Text("insight_assessment03_instruction01_reference"),
                        MCP.Text("insight_assessment03_instruction01_reference_popbody"),
                        MCP.Text("insight_assessment03_instruction01_title")
                    );

                    InsightManager.Instance.SetLongTitleUnderline(false, false);

                    InsightManager.Instance.practiceCanvas = localCanvas;
                    InsightManager.Instance.mainCanvas = localCanvas;

                    if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
                    {
                        AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                    }

                    switch (InsightManager.Instance.currentScreenIndex)
                    {
                        case 0: //INSTRUCTION
                        case 1: //INSTRUCTION
                        case 2: //INSTRUCTION
                        case 3: //SPLTFT or BALANCE ANIMATION
                            AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.BalanceDemo);
                            localCanvas.SetActive(false);
                            break;
                        case 4: //BALANCE PRACTICE
                            if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
                            {
                                AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
                            }
                            AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

                            practiceBalance = true;
                            currentBalance = 0;

                            roomObj.SetActive(true);
                            insightCanvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                            break;
                        case 5: //BALANCE MAIN
                            if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
                            {
                                AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
                            }
                            AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

                            practiceBalance = false;
                            currentBalance = 0;
                            modelState = ModelState.LeftLegEyesOpen;

                            roomObj.SetActive(true);
                            insightCanvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                            break;
                        case 6: //BALANCE POSTSPLTFT
                            localCanvas.SetActive(false);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Nothing else runs until the setup succeeds.
            return;
        }
        else
        {
            // Debug keys: = and - nudge the time by one second, and space acts as Next.
            if (MCP.isDebug)
            {
                if (Input.GetKeyDown(KeyCode.Equals))
                    currentTimer++;
                if (Input.GetKeyDown(KeyCode.Minus))
                    currentTimer--;
                if (Input.GetKeyDown(KeyCode.Space))
                    NextState();
            }
        }

        // A negative trial index or a started post locks the time and Next buttons. The pause
        // button stays usable only before posting.
        if (currentBalance < 0 || postedJson)
        {
            increaseButton.interactable = false;
            decreaseButton.interactable = false;
            nextButton.GetComponent<Button>().interactable = false;

            if (postedJson)
            {
                pauseButton.GetComponent<Button>().interactable = false;
            }
            else
            {
                pauseButton.GetComponent<Button>().interactable = true;
            }
        }
        else
        {
            // If the game is paused through timeScale while a trial runs, the trial is dropped
            // rather than stored: the timer goes back to zero, the dial clears and the pose is
            // released.
            if (!stopped && Time.timeScale == 0f)
            {
                stopped = true;
                animPlaying = false;
                currentTimer = 0f;
                timerObj.animDone = true;
                timerObj.duration = 0f;
                timerObj.value = currentTimer;
                timerObj.SetFillAmount(currentTimer / maxTimer);
                Animator anim = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
                anim.SetBool("RightLeg", false);
                anim.SetBool("LeftLeg", false);
                anim.SetBool("EyesClosed", false);
            }

            // countdownTimer above the interval means no countdown is in progress, so the timer is
            // either running or stopped.
            if (countdownTimer > countdownInterval)//countdown timer can play
            {
                if (stopped) //ACTIVE OR NOT
                {
                    // A stored time above zero means this trial is done: the nudge buttons and
                    // Next are on and pause is off. Otherwise only the play button is offered, to
                    // start the trial.
                    if (currentBalance < balanceTimer.Length && balanceTimer[currentBalance] > 0)//HALT BUTTON AVAILABLE
                    {
                        increaseButton.interactable = true;
                        decreaseButton.interactable = true;
                        pauseButton.GetComponent<Button>().interactable = false;
                        nextButton.GetComponent<Button>().interactable = true;
                    }
                    else
                    {
                        increaseButton.interactable = false;
                        decreaseButton.interactable = false;
                        pauseButton.GetComponent<Button>().interactable = true;
                        nextButton.GetComponent<Button>().interactable = false;
                    }

                    pauseButton.transform.Find("PauseButtonIcon").GetComponent<Image>().sprite = playSprite;
                }
                else
                {
                    increaseButton.interactable = false;
                    decreaseButton.interactable = false;
                    pauseButton.GetComponent<Button>().interactable = true;
                    nextButton.GetComponent<Button>().interactable = false;
                    pauseButton.transform.Find("PauseButtonIcon").GetComponent<Image>().sprite = pauseSprite;
                    // The time is counted here, not by the dial, which StartAnimTimer sets
                    // animating on its own over maxTimer.
                    currentTimer += Time.deltaTime;

                    // Half a second of grace lets the rounded display reach 30 before the trial
                    // stops itself with a long beep. ToggleTimer stops the trial and stores the
                    // time, and currentTimer is then set to exactly maxTimer.
                    if (currentTimer > maxTimer + 0.5f)
                    {
                        SoundManager.Instance.PlaySound(intervalBeep, "sfx", 1f, 1f);
                        ToggleTimer();
                        currentTimer = maxTimer;
                    }
                    else
                    {
                        timerObj.value = maxTimer;
                        timerObj.maxvalue = maxTimer;
                    }
                }

                // Rounds half up for display and speech: 4.4 shows 4 and 4.5 shows 5.
                int icurrentTimer = (int)(currentTimer + 0.5f);

                // icurrentTimerLastUpdate starts at -1 and holds last frame's value, so each whole
                // second is spoken once. Speech happens only while running and only for 1 to 30,
                // which keeps the index inside numbers.
                if (!stopped && icurrentTimer > 0 && icurrentTimer <= 30 && icurrentTimer != icurrentTimerLastUpdate)
                {
                    SoundManager.Instance.PlaySound(numbers[icurrentTimer], "speech", 1f, 1f);
                }

                timerTextObj.text = icurrentTimer.ToString();
                icurrentTimerLastUpdate = icurrentTimer;
            }
            else
            {
                // The countdown runs for countdownInterval seconds after ToggleTimer zeroes
                // countdownTimer.
                countdownTimer += Time.deltaTime;

                // With the interval at 3, "ready" shows for the first 2 seconds and "go" from 2 to
                // 3, and each beep plays once.
                if ((countdownInterval - countdownTimer) > 1)
                {
                    if (!readyClipPlayed)
                    {
                        readyClipPlayed = true;
                        SoundManager.Instance.PlaySound(shortBeep, "sfx", 1f, 1f);
                    }
                    timerTextObj.text = MCP.Text("sessions_ready");
                }
                else
                {
                    if (!goClipPlayed)
                    {
                        goClipPlayed = true;
                        SoundManager.Instance.PlaySound(intervalBeep, "sfx", 1f, 1f);
                    }
                    timerTextObj.text = MCP.Text("sessions_go");
                }


                // The pose is set from 0.5 s in. On the frame the countdown passes 3 s, the dial
                // animation starts, and the next frame takes the timing branch above.
                if (!stopped)
                {
                    if (countdownTimer > (countdownInterval - 2.5f))
                        SetAnimation();

                    if (countdownTimer > countdownInterval)
                        StartAnimTimer();
                }

                // All buttons are locked during the countdown.
                increaseButton.interactable = false;
                decreaseButton.interactable = false;
                pauseButton.GetComponent<Button>().interactable = false;
                nextButton.GetComponent<Button>().interactable = false;
                pauseButton.transform.Find("PauseButtonIcon").GetComponent<Image>().sprite = pauseSprite;
            }
        }
    }

    /// <summary>
    /// Sets the Animator bools for the current pose once per trial. The leg bools are cleared again
    /// when the trial stops.
    /// </summary>
    private void SetAnimation()
    {
        if (!animPlaying)
        {
            animPlaying = true;

            Animator anim = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();

            switch (modelState)
            {
                case ModelState.LeftLegEyesOpen:
                    anim.SetBool("EyesClosed", false);
                    anim.SetBool("LeftLeg", true);
                    break;
                case ModelState.RightLegEyesOpen:
                    anim.SetBool("EyesClosed", false);
                    anim.SetBool("RightLeg", true);
                    break;
                case ModelState.LeftLegEyesClosed:
                    anim.SetBool("EyesClosed", true);
                    anim.SetBool("LeftLeg", true);
                    break;
                case ModelState.RightLegEyesClosed:
                    anim.SetBool("EyesClosed", true);
                    anim.SetBool("RightLeg", true);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Starts the dial's own 30-second animation from now and rearms the ready/go beeps for the
    /// next countdown.
    /// </summary>
    private void StartAnimTimer()
    {
        readyClipPlayed = false;
        goClipPlayed = false;

        timerObj.startTime = Time.time;
        timerObj.animDone = false;
        timerObj.duration = maxTimer;
        timerObj.StartAnimation();
    }

    /// <summary>
    /// Shows the sidebar text and the eye and leg icons for the current pose. The spoken
    /// instruction plays only from screen 4 on, not during the demo screens.
    /// </summary>
    private void SetTaskTextAndIcons()
    {
        switch (modelState)
        {
            case ModelState.LeftLegEyesOpen:
                instructionTextObj.text = MCP.Text("insight_assessment03_mainassessment_sidebartext02");
                eyeImageObj.sprite = eyeOpenSprite;
                legImageObj.sprite = legLeftSprite;

                if (InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex > 3)
                    InsightManager.Instance.PlayAudioInstruction("balanceInstruction4");
                break;
            case ModelState.RightLegEyesOpen:
                instructionTextObj.text = MCP.Text("insight_assessment03_mainassessment_sidebartext01");
                eyeImageObj.sprite = eyeOpenSprite;
                legImageObj.sprite = legRightSprite;

                if (InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex > 3)
                    InsightManager.Instance.PlayAudioInstruction("balanceInstruction3");
                break;
            case ModelState.LeftLegEyesClosed:
                instructionTextObj.text = MCP.Text("insight_assessment03_mainassessment_sidebartext04");
                eyeImageObj.sprite = eyeClosedSprite;
                legImageObj.sprite = legLeftSprite;

                if (InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex > 3)
                    InsightManager.Instance.PlayAudioInstruction("balanceInstruction6");
                break;
            case ModelState.RightLegEyesClosed:
                instructionTextObj.text = MCP.Text("insight_assessment03_mainassessment_sidebartext03");
                eyeImageObj.sprite = eyeClosedSprite;
                legImageObj.sprite = legRightSprite;

                if (InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex > 3)
                    InsightManager.Instance.PlayAudioInstruction("balanceInstruction5");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Bound to the play/pause button; either way, audio instructions stop and a click plays. From
    /// stopped, it zeroes both clocks so Update runs the countdown. From running, it stops, stores
    /// currentTimer as this trial's time, releases the leg pose and shows the confirm text and
    /// audio.
    /// </summary>
    public void ToggleTimer()
    {

        if (InsightManager.Instance != null)
        {
            InsightManager.Instance.StopAudioInstructions();
        }
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        if (stopped)
        {
            currentTimer = 0f;
            countdownTimer = 0f;
            timerObj.SetFillAmount(0f);
            stopped = false;
            animPlaying = false;
        }
        else
        {
            stopped = true;
            animPlaying = false;

            timerObj.animDone = true;
            timerObj.duration = 0f;
            timerObj.value = currentTimer;

            // This guard keeps an index past the last trial from writing outside the array.
            if (currentBalance < balanceTimer.Length)
            {
                balanceTimer[currentBalance] = currentTimer;
            }
            Animator anim = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
            anim.SetBool("RightLeg", false);
            anim.SetBool("LeftLeg", false);

            // The sidebar switches to the confirm text while the stopped time can still be nudged.
            instructionTextObj.text = MCP.Text("insight_assessment03_mainassessment_sidebartext05");

            if (InsightManager.Instance != null)
            {
                Debug.LogWarning("Playing Submit Audio");
                InsightManager.Instance.PlayAudioInstruction("balanceInstruction7");
            }
        }
    }

    /// <summary>
    /// Nudges the stopped time up one second, capped at maxTimer. Only currentTimer and the dial
    /// fill change; NextState is what stores the value.
    /// </summary>
    public void IncreaseTimer()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        currentTimer += 1;

        if (currentTimer > maxTimer)
            currentTimer = maxTimer;

        timerObj.SetFillAmount(currentTimer / maxTimer);
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
    }

    /// <summary>
    /// Nudges the time down one second with a floor of 0.001, so the time NextState stores stays
    /// above zero: 0.5 becomes 0.001.
    /// </summary>
    public void DecreaseTimer()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        currentTimer -= 1;

        if (currentTimer < 0.001f)
            currentTimer = 0.001f;

        timerObj.SetFillAmount(currentTimer / maxTimer);
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
    }

    /// <summary>
    /// Bound to Next; it stores the possibly nudged time for the current trial and moves on. From
    /// practice it hands off to the main screen, and after the last main trial it builds and posts
    /// the results. Otherwise it shows the next pose.
    /// </summary>
    public void NextState()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
        {
            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
        }
        AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Balance);

        roomObj.SetActive(true);
        insightCanvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

        // A negative index only steps up one trial and zeroes both clocks.
        if (currentBalance < 0)
        {
            currentBalance++;
            modelState = (ModelState)currentBalance;
            currentTimer = 0f;
            countdownTimer = 0f;
        }
        else
        {
            // Without a main camera nothing is stored; the index just advances and the next pose
            // is shown.
            if (Camera.main != null)
            {
                if (InsightManager.Instance != null)
                {
                    // With InsightManager present, times are stored only from screen 4 on.
                    if (InsightManager.Instance.currentScreenIndex > 3)
                        balanceTimer[currentBalance] = currentTimer;
                }
                else
                {
                    balanceTimer[currentBalance] = currentTimer;
                }

                // In practice the index stays 0, so the branch below sets pose 0, left leg with
                // eyes open, for the first main trial.
                if (practiceBalance)
                {
                    practiceBalance = false;
                    // The practice time has done its part (it let Next on): the first main trial starts untimed.
                    balanceTimer[currentBalance] = -1f;

                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.NextScreen(false);
                    }
                }
                else
                {
                    // After main trial 4 the index reaches 4 and the results branch runs.
                    currentBalance++;
                }
                // All four trials are done: hide the avatar and room, return the canvas to
                // screen-space camera, then report.
                if (currentBalance >= balanceTimer.Length)
                {
                    if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
                    {
                        AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                    }

                    roomObj.SetActive(false);
                    insightCanvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;

                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.StopAudioInstructions();
                        List<TrialData> trialDataList = new List<TrialData>();
                        // Index order matches ModelState: even indices are left leg and indices 2
                        // and 3 are eyes closed. That gives trials 1 L/O, 2 R/O, 3 L/C and 4 R/C,
                        // all with trial type "M".
                        for (int i = 0; i < balanceTimer.Length; i++)
                        {
                            string leg = "R";
                            string eyes = "O";

                            if (i % 2 == 0)
                                leg = "L";
                            if (i > 1)
                                eyes = "C";

                            TrialData trialData = new TrialData(i + 1, "M", leg, eyes, balanceTimer[i]);
                            trialDataList.Add(trialData);
                        }

                        string json = JsonMapper.ToJson(trialDataList);

                        if (MCP.isDebug)
                            Debug.Log("Complete: " + json);

                        InsightManager.Instance.StopAudioInstructions();
                        // With a user, the data is posted once as assessment 4, starting at retry
                        // 0. Without one, as in editor testing, it goes straight to the success
                        // path.
                        if (MCP.userInfo != null)
                        {
                            if (!postedJson)
                            {
                                InsightManager.Instance.loadingPanelObj.SetActive(true);

                                StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 4, json, 0));
                                postedJson = true;
                            }
                        }
                        else
                        {
                            PostInsightDataSuccess();
                        }
                    }
                }
                else
                {
                    // Next pose: the index is cast to ModelState, the text, icons and audio are
                    // updated, play is enabled and the dial is cleared.
                    modelState = (ModelState)currentBalance;
                    SetTaskTextAndIcons();

                    pauseButton.GetComponent<Button>().interactable = true;

                    currentTimer = 0f;
                    timerObj.SetFillAmount(currentTimer / maxTimer);
                }
            }
            else
            {
                currentBalance++;
                modelState = (ModelState)currentBalance;
                SetTaskTextAndIcons();

                pauseButton.GetComponent<Button>().interactable = true;

                currentTimer = 0f;
                timerObj.SetFillAmount(currentTimer / maxTimer);
            }

        }
    }

    /// <summary>
    /// Builds four sample rows numbered 1 to 4 and logs their JSON.
    /// </summary>
    private void GenerateTestData()
    {
        testData = new List<TestData>();

        for (int i = 0; i < balanceTimer.Length; i++)
        {
            TestData trialData = new TestData()
            {
                trialNumber = (i + 1).ToString(),
                givenAnswer = (i + 1).ToString(),
                answerTime = (i + 1).ToString()
            };
            testData.Add(trialData);
        }

        string json = JsonMapper.ToJson(testData);
        Debug.Log("TestData: " + json);
    }

    /// <summary>
    /// Reads the test rows from a text resource and parses them with LitJson.
    /// </summary>
    private void LoadTestData()
    {
        if (testData == null)
            GenerateTestData();

        string json = Resources.Load<TextAsset>("Test/Insight/Balance/01_full").text;
        testData = JsonMapper.ToObject<List<TestData>>(json);
    }

    /// <summary>
    /// Fills all four trial times from the test rows' givenAnswer and reports them as NextState
    /// does. testData needs at least four rows, and a value that does not parse becomes 0.
    /// </summary>
    public void GenerateFakeData()
    {
        LoadTestData();
        List<TrialData> trialDataList = new List<TrialData>();

        for (int i = 0; i < balanceTimer.Length; i++)
        {
            float time = 0f;
            float.TryParse(testData[i].givenAnswer, out time);
            balanceTimer[i] = time;

            string leg = "R";
            string eyes = "O";

            if (i % 2 == 0)
                leg = "L";
            if (i > 1)
                eyes = "C";

            TrialData trialData = new TrialData(i + 1, "M", leg, eyes, balanceTimer[i]);
            trialDataList.Add(trialData);
        }

        string json = JsonMapper.ToJson(trialDataList);

        if (MCP.isDebug)
            Debug.Log("Complete: " + json);

        if (MCP.userInfo != null)
        {
            if (!postedJson)
            {
                InsightManager.Instance.loadingPanelObj.SetActive(true);

                StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 4, json, 0));
                postedJson = true;
            }
        }
        else
        {
            PostInsightDataSuccess();
        }
    }

    /// <summary>
    /// Mean of the four stored times, with any -1 entries included in the sum: {10, 20, 30, 40}
    /// gives 25.
    /// </summary>
    private float GetAverageBalanceTimer()
    {
        float total = 0f;

        for (int i = 0; i < balanceTimer.Length; i++)
        {
            total += balanceTimer[i];
        }

        return total / balanceTimer.Length;
    }

    /// <summary>
    /// Callback for a successful post, also called directly when there is no user. With the camera
    /// and InsightManager present, it hides the loading panel and moves to the next screen, passing
    /// true only when leaving screen 4. It then resets the result dials and unloads this scene.
    /// </summary>
    private void PostInsightDataSuccess()
    {
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                InsightManager.Instance.loadingPanelObj.SetActive(false);
                InsightManager.Instance.EnableBackground(true);

                InsightManager.Instance.NextScreen(InsightManager.Instance.currentScreenIndex == 4);
                InsightManager.Instance.SetResultDialsDefault();

                SceneManager.UnloadSceneAsync("BalanceAssessment");
            }
        }
    }

    /// <summary>
    /// Failure callback: while the retry number is at most 3, it posts again and passes that number
    /// back to PostInsightData. Above 3, it hides the loading panel and hands the failure to
    /// InsightManager.
    /// </summary>
    private void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, System.Action success)
    {
        if (_retryNumber > 3) //3 retries of post
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            InsightManager.Instance.PostInsightDataFailed(assessmentNumber, json, success);
        }
        else
        {
            StartCoroutine(InsightManager.Instance.PostInsightData(success, PostInsightDataFailed, assessmentNumber, json, _retryNumber));
        }
    }

    /// <summary>
    /// Starts a fresh round of attempts at retry number 0, with the loading panel shown.
    /// </summary>
    public void RetryPostInsightData(int assessmentNumber, string json, System.Action success)
    {
        InsightManager.Instance.loadingPanelObj.SetActive(true);
        PostInsightDataFailed(0, assessmentNumber, json, success);
    }

    /// <summary>
    /// Skips the live trials by reporting the test-resource times instead.
    /// </summary>
    public void SkipAllAssessment()
    {
        GenerateFakeData();
    }

    /// <summary>
    /// Hides the avatar model when this object goes away, unless it is the clinician avatar.
    /// </summary>
    private void OnDestroy()
    {
        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != (int)AvatarController.AvatarType.Clinician)
        {
            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
        }
    }
}
