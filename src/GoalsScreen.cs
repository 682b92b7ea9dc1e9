/*
 * Drives the goals screen. It loads goal categories and then goals through MCP coroutines, fills
 * an area dropdown and a row of goal dials, and opens a popup to create, edit, complete or delete
 * one goal. Control runs Start, GetGoalCategories, LoadGoalCategoriesSuccess, Initialize, GetGoals
 * and then SetupGoalSlots. Each request has a failure handler that re-issues it until the retry
 * number it receives passes 3, then shows an error popup whose retry starts again at 0. goalToEdit
 * is the shared working copy: GoalDialClicked fills it, Update compares it with the dial, the edit
 * and confirmation handlers change it, and DoUpdateGoal sends it, with gc recording which
 * confirmation is pending.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;
using System.Globalization;

public class GoalsScreen : MonoBehaviour
{
    public GameObject localCanvas;

    public TextMeshProUGUI dashboardTitle;

    //set this up in the inspector
    public TMP_Dropdown popupAreaDropdown;

    public TMP_InputField popupDescription;
    public InteractiveDial popupInteractiveDial;

    public Button popupDeleteButton;
    public Button popupSaveButton;
    public GameObject goalPopup;

    /// <summary>
    /// Indexed both by a goal's goal_number in SetupGoalSlots and by the clicked dial number in
    /// GoalDialClicked, so the list order must match the slot numbers the API uses.
    /// </summary>
    public List<GameObject> goalDials;

    public GameObject goalParent;

    public List<Button> infoButtons;
    public Button historyButton;
    public GameObject toolTip;

    /// <summary>
    /// Built in areaTags order, so its index equals the dropdown option index; OnEditFinished
    /// relies on that to turn the selected option back into a category tag.
    /// </summary>
    List<GoalCategory> catList;

    AudioClip deleteSound;

    public class GoalCategory
    {
        public string catName;
        public string catTag;
    };

    /// <summary>
    /// Read here only by index: areaTags builds the dropdown, and descTags is looked up with the
    /// same dropdown value to pick placeholder text.
    /// </summary>
    public class GoalCategories
    {
        public List<string> areaTags;
        public List<string> descTags;
        public GoalCategories()
        {
            areaTags = new List<string>();
            descTags = new List<string>();
        }
    };

    /// <summary>
    /// Static, so one instance is shared by every GoalsScreen and outlives a reload of the scene.
    /// </summary>
    public static GoalCategories goalCatList = new GoalCategories();

    /// <summary>
    /// Serialized so it shows in the inspector, but Start replaces it with a new goal.
    /// </summary>
    [SerializeField]
    MCP.Goal goalToEdit;

    /// <summary>
    /// Never changed here; copying it into goalToEdit is how the working goal is reset.
    /// </summary>
    MCP.Goal emptyGoal;

    /// <summary>
    /// Rebuilt in SetupGoalSlots, ordered by date_set, and searched by goal id in GoalDialClicked.
    /// </summary>
    public List<MCP.Goal> openGoals; //contains all goals that are not completed. should be one for every goal dial

    /// <summary>
    /// Set when the popup opens, so Update can wait for the slide-in to finish and then call
    /// InitDial exactly once.
    /// </summary>
    bool goalButtonPressed;

    enum GoalConfirmation
    {
        None,
        Complete,
        Delete
    }
    /// <summary>
    /// Set by DeleteGoal or CompleteGoal, read by DoUpdateGoal and UpdateGoalSuccess, and returned
    /// to None by DismissConfirmationPopup and UpdateGoalSuccess.
    /// </summary>
    GoalConfirmation gc;

    public GameObject loadingPopup;
    public GameObject confirmationPopup;

    public void Start()
    {

        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_goals");

        catList = new List<GoalCategory>();

        // Each listener captures its own button. The tooltip text is chosen by the name of the
        // button's parent, and any other parent name shows the tooltip with whatever title and
        // content it already held.
        foreach(Button b in infoButtons)
        {
            b.onClick.AddListener(() =>
            {
                RectTransform rt = toolTip.GetComponent<RectTransform>();
                rt.position = b.GetComponent<RectTransform>().position;

                toolTip.GetComponent<BobUIElement>().StartSet();
                toolTip.SetActive(true);
                ToolTipPopup tp = toolTip.GetComponent<ToolTipPopup>();
                switch (b.transform.parent.name)
                {
                    case "PGOption":
                        tp.SetTitle(MCP.Text("goals_tooltip_title02"));
                        tp.SetContent(MCP.Text("goals_tooltip_text02"));
                        break;
                    case "AreaOption":
                        tp.SetTitle(MCP.Text("goals_tooltip_title01"));
                        tp.SetContent(MCP.Text("goals_tooltip_text01"));
                        break;
                    case "ProgressOption":
                        tp.SetTitle(MCP.Text("goals_tooltip_title03"));
                        tp.SetContent(MCP.Text("goals_tooltip_text03"));
                        break;
                    default:
                        break;
                }
            });
        }

        // Stays up across both loads: LoadGoalCategoriesSuccess hides it and Initialize shows it
        // again until the goals arrive.
        loadingPopup.SetActive(true);

        goalToEdit = new MCP.Goal();
        emptyGoal = new MCP.Goal();

        // The last argument is the starting retry number.
        StartCoroutine(MCP.GetGoalCategories(LoadGoalCategoriesSuccess, LoadGoalCategoriesFailed, 0));
    }


    void LoadGoalCategoriesSuccess()
    {
        loadingPopup.SetActive(false);

        foreach (var area in goalCatList.areaTags)
        {
            GoalCategory gc = new GoalCategory();
            // Lowering before ToTitleCase turns text such as "PHYSICAL HEALTH" into "Physical
            // Health". The fixed en-US culture keeps the casing independent of the device culture.
            gc.catName = new CultureInfo("en-US", false).TextInfo.ToTitleCase(MCP.Text(area).ToLower());
            gc.catTag = area;
            catList.Add(gc);
        }
        // Options are appended straight to the options list after clearing, so option i is
        // catList[i].
        popupAreaDropdown.ClearOptions();
        foreach (GoalCategory gc in catList)
        {
            TMP_Dropdown.OptionData od = new TMP_Dropdown.OptionData();
            od.text = gc.catName;
            popupAreaDropdown.options.Add(od);
        }
        // Goals are requested only after the categories exist, because SetupGoalSlots and the
        // popup read the category tags.
        Initialize();
    }


    /// <summary>
    /// Entry point for the error popup's retry: it shows the spinner again and restarts the count
    /// at 0.
    /// </summary>
    void RetryLoadGoalCategories(Action success)
    {
        loadingPopup.SetActive(true);
        LoadGoalCategoriesFailed(0, success);
    }


    void LoadGoalCategoriesFailed(int _retryNumber, Action success)
    {
        // A handler called with a retry number of 4 or more stops retrying and hands control to
        // the error popup.
        if (_retryNumber > 3)
        {
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryLoadGoalCategories, success, localCanvas);
            return;
        }

        // Passes success through unchanged, so a retry that succeeds finishes on the same callback
        // as the first attempt.
        StartCoroutine(MCP.GetGoalCategories(success, LoadGoalCategoriesFailed, _retryNumber));
    }



    void Initialize()
    {
        loadingPopup.SetActive(true);
        StartCoroutine(MCP.GetGoals(GetGoalsSuccess, GetGoalsFailed, 0));
    }

    void GetGoalsSuccess()
    {
        SetupGoalSlots();
        loadingPopup.SetActive(false);
    }

    void RetryGetGoals(Action success)
    {
        loadingPopup.SetActive(true);
        GetGoalsFailed(0, success);
    }

    void GetGoalsFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetGoals, success, localCanvas);
            return;
        }

        StartCoroutine(MCP.GetGoals(success, GetGoalsFailed, _retryNumber));
    }


    public void OnDropdownChanged()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        //If "None" is selected in the dropdown, change description to reflect the selection and to prompt user to specifically define goal in their own words
        TextMeshProUGUI placeholderText = popupDescription.gameObject.transform.Find("Text Area/Placeholder").GetComponent<TextMeshProUGUI>();

        if (placeholderText != null)
        {
            // If descTags is shorter than the option list, the placeholder keeps its previous
            // text.
            if (popupAreaDropdown.value < goalCatList.descTags.Count)
            {
                placeholderText.text = MCP.Text(goalCatList.descTags[popupAreaDropdown.value]);
            }

        }

        // Option 0 means no area, so free text is blocked until a real area is chosen.
        popupDescription.interactable = popupAreaDropdown.value != 0;
    }

    public void OnDescriptionEdited()
    {

    }


    void Update()
    {
        if (goalButtonPressed)
        {
            // Polled every frame because the slide has no completion callback here; the dial is
            // initialised only once it is fully on screen.
            if(goalPopup.transform.Find("Background").GetComponent<SlideObjectOnScreen>().GetIsFinished())
            {
                popupInteractiveDial.InitDial();
                goalButtonPressed = false;
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            toolTip.SetActive(false);
        }

        // Aspect is width divided by height. For example, 1.333 (4:3) gives a scale of 1.2, 1.6
        // (16:10) gives 1.1, and 1.78 (16:9) gives 1.
        if (Camera.main.aspect < 1.34f) //3:4
            goalParent.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        else if (Camera.main.aspect < 1.71f) //9:16
            goalParent.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        else
            goalParent.transform.localScale = Vector3.one;

        if (goalToEdit != null && goalToEdit.history != null)
        {
            // For a saved goal, saving is enabled only while the dial differs from history[0]. For
            // example, stored 40 with dial 40 is disabled and dial 55 is enabled. A PulseUIElement
            // is added only on the change from disabled to enabled, not every frame.
            if (goalToEdit.history.Count > 0)
            {
                if (goalToEdit.history[0].value == popupInteractiveDial.GetDialValueInt())
                {
                    popupSaveButton.interactable = false;
                }
                else
                {
                    if(!popupSaveButton.interactable)
                    {
                        popupSaveButton.interactable = true;
                        popupSaveButton.gameObject.AddComponent<PulseUIElement>();
                    }
                }
            }
            else
            {
                //not yet saved
                if (popupDescription.text.Length > 0 && popupAreaDropdown.value != 0)
                {
                    if(!popupSaveButton.interactable)
                    {
                        popupSaveButton.interactable = true;
                        popupSaveButton.gameObject.AddComponent<PulseUIElement>();
                    }
                }
                else
                {
                    popupSaveButton.interactable = false;
                }
            }
        }
    }


    public void SetupGoalSlots()
    {
        //reset goal dials that have no goal already
        for (int x = 0; x < goalDials.Count; x++)
        {
            GoalDial gD = goalDials[x].GetComponent<GoalDial>();
            gD.activeGoalID = string.Empty;
            // Slot keys use the 1-based index padded to two digits, so x = 0 reads
            // "goals_overview_areatitle01".
            gD.SetGoalsTitle(MCP.Text("goals_overview_areatitle" + (x + 1).ToString("00")));
            gD.SetGoalsDescription(MCP.Text("goals_overview_descriptiontitle" + (x + 1).ToString("00")));
            gD.SetGoalsValue("");
        }

        if (MCP.goals == null)
            return;
        if (MCP.goals.Count == 0)
            return;

        // Sorts MCP.goals itself, ascending by date_set, so openGoals and the dial fill order
        // follow the date each goal was set.
        MCP.goals.Sort((MCP.Goal a, MCP.Goal b) => { return a.date_set.CompareTo(b.date_set); });

        if (openGoals == null)
        {
            openGoals = new List<MCP.Goal>();
        }
        else
        {
            openGoals.Clear();
        }

        // An open goal is one whose date_complete equals this invalid-date value; CompleteGoal
        // sets a real date instead.
        DateTime tempComplete = SolriVioUtility.GetInvalidDate();

        foreach (MCP.Goal g in MCP.goals)
        {
            if (g.date_complete == tempComplete)
            {
                openGoals.Add(g);
            }
        }

        //position of the goal number index determines where in the goaldials array they get put - goal number is from the API!!

        Debug.LogWarning("There are " + openGoals.Count + " open goals");
        for (int i = 0; i < openGoals.Count; i++)
        {
            // goal_number must lie between 0 and goalDials.Count - 1. If two open goals share a
            // number, the one set later overwrites the dial.
            GoalDial gD = goalDials[openGoals[i].goal_number].GetComponent<GoalDial>();
            if (gD == null)
            {
                Debug.LogWarning("goal dial is null !!!");
                continue;
            }
            gD.SetGoalsTitle(MCP.Text(openGoals[i].goal_area)); //retrieving title now from tag
            gD.SetGoalsDescription(openGoals[i].description);
            // history[0] is the value shown and compared throughout this class, so every open goal
            // needs at least one history entry.
            gD.SetGoalsValue(openGoals[i].history[0].value);
            gD.activeGoalID = openGoals[i].goal_id;
        }

        // Clears the working goal so that no edit carries over after the slots are rebuilt.
        goalToEdit.Copy(emptyGoal);
    }


    public void OpenHistoryScreen()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        StartCoroutine(SolriVioUtility.LoadMenu("GoalsHistoryScreen", false));
    }


    public void ShowConfirmationPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        confirmationPopup.SetActive(true);
    }


    public void DismissGoalPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        goalPopup.SetActive(false);
        popupInteractiveDial.Reset();
    }


    public void DismissConfirmationPopup()
    {
        // Completion is triggered by the dial reaching 100, so cancelling it puts the dial back to
        // the stored value. gc is read before it is reset.
        if(gc == GoalConfirmation.Complete)
        {
            popupInteractiveDial.SetDialValue(goalToEdit.history[0].value);
        }

        gc = GoalConfirmation.None;
        // Undoes both flags that DeleteGoal and CompleteGoal may have set on the working goal.
        goalToEdit.date_complete = SolriVioUtility.GetInvalidDate();
        goalToEdit.is_deleted = false;

        confirmationPopup.SetActive(false);
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
    }

    void SetPopupData(GoalDial gD, MCP.Goal goal)
    {
        popupDescription.text = goal.description;

        //isNew is true if the goal has been setup as a new goal - no goal ID
        bool isNew = goal.goal_id == string.Empty;

        // The later assignment wins: after this method the description is editable only for an
        // existing goal, until OnDropdownChanged sets it from the dropdown value.
        popupDescription.interactable = isNew;
        popupInteractiveDial.SetInteractable(!isNew);
        if (!isNew)
        {
            popupAreaDropdown.value = 0;
            // The value stays 0 while the caption is overwritten, so a locked dropdown still
            // displays the goal's own area.
            popupAreaDropdown.captionText.text = MCP.Text(goal.goal_area);
            popupInteractiveDial.SetDialValue(goal.history[0].value);
            popupDeleteButton.interactable = true;
        }
        else
        {
            popupAreaDropdown.value = 0;
            popupAreaDropdown.captionText.text = popupAreaDropdown.options[0].text;
            // A new goal starts at 0 with the dial locked, and it has nothing to delete.
            popupInteractiveDial.SetDialValue(0);

            popupDeleteButton.interactable = false;
        }

        popupSaveButton.interactable = !isNew;

        popupAreaDropdown.interactable = isNew;
        popupDescription.interactable = !isNew;
    }


    int currentDialIndex;
    public void GoalDialClicked(int number)
    {
        currentDialIndex = number;
        //find goal that is associated with this dial
        Debug.LogWarning("CLICKED GOAL DIAL " + currentDialIndex);
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        GoalDial gD = goalDials[currentDialIndex].GetComponent<GoalDial>();

        //copy data from open goals list
        goalToEdit.Copy(emptyGoal);
        // Storing the dial index means a new goal created from this popup is tied to this slot.
        goalToEdit.goal_number = currentDialIndex;
        // An empty dial has an empty activeGoalID and matches no open goal, so goalToEdit stays a
        // blank goal carrying only goal_number.
        for (int i = 0; i < openGoals.Count; i++)
        {
            if (gD.activeGoalID == openGoals[i].goal_id)
            {
                goalToEdit.Copy(openGoals[i]);
                break;
            }
        }

        SetPopupData(gD, goalToEdit);
        goalPopup.SetActive(true);
        goalButtonPressed = true;
    }


    public void DeleteGoal()
    {
        Debug.LogWarning("Setting deleted flag");
        // Only marks the working goal; nothing is sent until DoUpdateGoal runs, and
        // DismissConfirmationPopup clears the flag.
        goalToEdit.is_deleted = true;
        gc = GoalConfirmation.Delete;
        // Text is placed by child position: title at 0, body at 1 and button label under child 4,
        // so the popup hierarchy must keep that layout.
        confirmationPopup.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = MCP.Text("goals_delete_popovertext01");
        confirmationPopup.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = MCP.Text("goals_delete_popovertitle01");
        confirmationPopup.transform.GetChild(0).GetChild(4).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = MCP.Text("goals_delete_popoverbutton02");
        ShowConfirmationPopup();
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
    }


    public void CompleteGoal()
    {
        Debug.LogWarning("Setting completed date");
        // A real date makes the goal no longer open, so SetupGoalSlots will leave it off the
        // dials.
        goalToEdit.date_complete = DateTime.Now;
        gc = GoalConfirmation.Complete;
        confirmationPopup.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = MCP.Text("goals_complete_popovertext01");
        confirmationPopup.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = MCP.Text("goals_complete_popovertitle01");
        confirmationPopup.transform.GetChild(0).GetChild(4).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = MCP.Text("goals_complete_popoverbutton02");
        ShowConfirmationPopup();
    }


    public void UpdateGoal()
    {
        Debug.LogWarning("Update goal called");
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        DoUpdateGoal();
    }


    public void OnEditFinished()
    {
        popupSaveButton.interactable = false;

        //deleted and completed goals do not call OnEditFinished
        if (goalToEdit.goal_id == string.Empty)
            goalToEdit.goal_area = catList[popupAreaDropdown.value].catTag;
        goalToEdit.description = popupDescription.text;

        if(goalToEdit.history.Count > 0)
        {
            Debug.Log("goal to edit value: " + goalToEdit.history[0].value + " dial value: " + popupInteractiveDial.GetDialValueInt());
            // If the dial did not move, nothing is sent. For example, stored 40 with dial 60
            // appends 60 to history and saves, while dial 100 opens the completion confirmation
            // instead.
            if(goalToEdit.history[0].value != popupInteractiveDial.GetDialValueInt())
            {
                if(popupInteractiveDial.GetDialValueInt() >= 100)
                {
                    //if value is complete now, notify that the goal will be completed
                    CompleteGoal();
                    //do not update goal in regards to this...
                    return;
                }
                else
                {
                    Debug.LogWarning("Adding history value: " + popupInteractiveDial.GetDialValueInt());
                    goalToEdit.AddHistoryValue(SolriVioUtility.SQLDateTime(DateTime.Now), popupInteractiveDial.GetDialValueInt());
                    // The history entry is added before DoUpdateGoal, so it is sent along with the
                    // goal.
                    DoUpdateGoal();
                }
            }
        }
        else
        {
            //new goal
            DoUpdateGoal();
        }
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
    }


    void DoUpdateGoal()
    {
        // Completion records the final dial value in history before the goal is sent.
        if (gc == GoalConfirmation.Complete)
        {
            Debug.LogWarning("Adding history value: " + popupInteractiveDial.GetDialValueInt());
            goalToEdit.AddHistoryValue(SolriVioUtility.SQLDateTime(DateTime.Now), popupInteractiveDial.GetDialValueInt());
        }
        else if(gc == GoalConfirmation.Delete)
        {
            if(deleteSound == null)
            {
                // The clip is loaded on the first delete and then cached in deleteSound.
                deleteSound = Resources.Load("Audio/PaperScrunch") as AudioClip;
            }

            SoundManager.Instance.PlaySound(deleteSound, "sfx", 1f, 1f);
        }

        loadingPopup.SetActive(true);
        // An empty goal_id means the goal was never stored, so it is added; AddGoal and UpdateGoal
        // share the same success handler.
        if (goalToEdit.goal_id != string.Empty)
        {
            //update goal if goal id is known
            StartCoroutine(MCP.UpdateGoal(UpdateGoalSuccess, UpdateGoalFailed, goalToEdit, 0));
        }
        else
        {
            //otherwise create a new goal
            StartCoroutine(MCP.AddGoal(UpdateGoalSuccess, AddGoalFailed, goalToEdit, 0));
        }
    }

    void UpdateGoalSuccess()
    {
        loadingPopup.SetActive(false);
        goalToEdit.Copy(emptyGoal);

        goalPopup.SetActive(false);
        // After completion the screen moves to the history screen. Otherwise the goals are
        // reloaded through Initialize, which rebuilds the dials.
        if (gc == GoalConfirmation.Complete)
        {
            gc = GoalConfirmation.None;
            OpenHistoryScreen();
        }
        else
        {
            gc = GoalConfirmation.None;
            Initialize();
            confirmationPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Error-popup retry for updates: it restarts the count at 0 with the same goal and callback.
    /// </summary>
    void RetryUpdateGoal(MCP.Goal goal, Action success)
    {
        loadingPopup.SetActive(true);
        UpdateGoalFailed(0, goal, success);
    }

    void UpdateGoalFailed(int _retryNumber, MCP.Goal goal, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<MCP.Goal, Action>(RetryUpdateGoal, goal, success, localCanvas);
            return;
        }

        StartCoroutine(MCP.UpdateGoal(success, UpdateGoalFailed, goal, _retryNumber));
    }

    /// <summary>
    /// Same as RetryUpdateGoal but for creating a goal, routed through AddGoalFailed.
    /// </summary>
    void RetryAddGoal(MCP.Goal goal, Action success)
    {
        loadingPopup.SetActive(true);
        AddGoalFailed(0, goal, success);
    }

    void AddGoalFailed(int _retryNumber, MCP.Goal goal, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<MCP.Goal, Action>(RetryAddGoal, goal, success, localCanvas);
            return;
        }

        StartCoroutine(MCP.AddGoal(success, AddGoalFailed, goal, _retryNumber));
    }
}
