/*
 * Loads an activity matrix from a JSON text file, edits it one activity at a time through Unity UI
 * fields and popups, and writes it back as JSON with an optional change log. The dropdown caption
 * picks the activity: GrabActivity finds its index, LoadActivityFieldData copies it into the
 * fields, and SaveActivityFieldData parses the fields back. An activity's text is split into
 * ActivityStatement entries in the shared activityStatements list, which both the edit popup and
 * the time estimates read, and GetNewActivityTextFromActivityStatements joins them again. The
 * flags triggerCheckboxChanges and triggerDropdownChanges block commits and reselection while the
 * code itself is filling fields.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This editor keeps a single ActivityMatrix_MELNETRA in memory. UI fields are committed back into it
/// before each navigation or popup, and a failed commit opens the edit error popup, which blocks
/// the action.
/// </summary>
public class ActivityMatrixEditor : MonoBehaviour
{
    #region Save Data Structures

    [System.Serializable]
    public class ActivityMatrixV2
    {
        public string version;
        public string matrixName;
        public List<ActivityMatrixV2Activity> exercises;
    }

    [System.Serializable]
    public class ActivityMatrixV2Activity
    {
        public string id;
        public string[] components;
        public int[] times;
        public int[] beepIntervals;
        public int numberOfSets;
        public ActivityMatrixV2GroupType[] groupTypes;
        public string[] exerciseGroupsText;
        public string movementTag;
        public string[] brainSkillsTargeted;
        public ActivityMatrixV2LimbsPropsInfo limbsPropsInfo;
        public ActivityMatrixV2PosterDataEntry[] posterData;
    }

    [System.Serializable]
    public class ActivityMatrixV2LimbsPropsInfo
    {
        public bool arms;
        public bool legs;
        public bool trunk;
        public bool head;
        public bool eyesClosed;
        public bool sitting;
        public bool table;
        public bool chair;
        public int chairPos;
        public bool cup;
        public bool holdingPen;
        public int beanBags;
        public bool gymBall;
        public bool wobbleboard;
    }

    [System.Serializable]
    public class ActivityMatrixV2PosterDataEntry
    {
        public int group_no;
        public int side;
        public List<int> sequence;

        public ActivityMatrixV2PosterDataEntry() { }

        public ActivityMatrixV2PosterDataEntry(int _group_no, int _side, List<int> _sequence)
        {
            this.group_no = _group_no;
            this.side = _side;
            this.sequence = _sequence;
        }
    }

    [System.Serializable]
    public enum ActivityMatrixV2GroupType
    {
        TIME, REST, TIME_WITH_BEEPS
    }

    /// <summary>
    /// Root object that LitJson reads and writes. SaveMatrix writes a file only when versionNumber
    /// differs from previouslyVersionLoadedOrSaved.
    /// </summary>
    [System.Serializable]
    public class ActivityMatrix_MELNETRA
    {
        public string versionNumber;
        public string matrixName;
        /// <summary>
        /// List order is dropdown order shifted by one, because the dropdown starts with a "---"
        /// placeholder.
        /// </summary>
        public List<Activity_MELNETRA> activities;
    }

    /// <summary>
    /// One exercise. Its id must be unique: SelectNewExercise draws codes until DoesExerciseExist
    /// finds no match, and GrabActivity picks the first activity whose id equals the dropdown
    /// caption.
    /// </summary>
    [System.Serializable]
    public class Activity_MELNETRA
    {
        public string id;
        public Difficulty_Level_MELNETRA lowLevel;
        public Difficulty_Level_MELNETRA medLevel;
        public Difficulty_Level_MELNETRA highLevel;
        public Limbs_MELNETRA limbs;
        public List<PosterDataEntry_MELNETRA> posterData;
        /// <summary>
        /// Stored with "*\n" between paragraphs, while the display and the statement parser use
        /// "\n\n". A paragraph may end in a marker such as &lt;time&gt;&lt;group&gt; or
        /// &lt;rest&gt;&lt;group&gt;, and CreateNewExercise ends its text with
        /// &lt;totreps&gt;&lt;group&gt;.
        /// </summary>
        public string activityText;
        public string movementTag;
        public int level;
        public string brainSkillsTargeted;
        public string notes;
    }

    /// <summary>
    /// Values are strings so that a field may be empty. SaveDifficultyData stores either "" or the
    /// integer text. CalculateEstimatedExerciseTime always parses totalRepetitions, and parses the
    /// other fields only when the activity text holds a statement type that uses them.
    /// </summary>
    [System.Serializable]
    public class Difficulty_Level_MELNETRA
    {
        public string repetitions;
        public string repSeconds;
        public string timeInSeconds;
        public string restTimeInSeconds;
        public string totalRepetitions;
    }

    [System.Serializable]
    public class Limbs_MELNETRA
    {
        public bool arms;
        public bool legs;
        public bool trunk;
        public bool head;
        public bool eyesClosed;
        public bool sitting;
        public bool table;
        public bool chair;
        public int chairPos;
        public bool cup;
        public bool holdingPen;
        public int beanBags;
        public bool gymBall;
        public bool wobbleboard;
    }

    [System.Serializable]
    public class PosterDataEntry_MELNETRA
    {
        public int group_no;
        public int side;
        public List<int> sequence;

        public PosterDataEntry_MELNETRA() { }

        public PosterDataEntry_MELNETRA(int _group_no, int _side, List<int> _sequence)
        {
            this.group_no = _group_no;
            this.side = _side;
            this.sequence = _sequence;
        }
    }

    #endregion

    /// <summary>
    /// One paragraph of an activity's text with its trailing marker removed. statementType records
    /// which marker it had, and statementTypeString mirrors that type as text wherever the type is
    /// set.
    /// </summary>
    [System.Serializable]
    public class ActivityStatement
    {
        public string content;
        public ActivityStatementType statementType;
        public string statementTypeString;

        public ActivityStatement() { }

        public ActivityStatement(string _content, ActivityStatementType _statementType, string _statementTypeString)
        {
            this.content = _content;
            this.statementType = _statementType;
            this.statementTypeString = _statementTypeString;
        }
    }

    /// <summary>
    /// The order matters. AddNewActivityEntryWithData lists these names in a dropdown, and
    /// OnEditEntry casts the dropdown index straight back to this enum. TOTREPS must stay last
    /// because it is dropped from the list with RemoveAt(Count - 1).
    /// </summary>
    [System.Serializable]
    public enum ActivityStatementType
    {
        WITHIN_GROUP, REST_GROUP, TIME_GROUP, REPS_GROUP, REPSEC_TIME_GROUP, REPSEC_REPS_GROUP, TOTREPS
    }

    /// <summary>
    /// Result of CalculateEstimatedExerciseTime. extraTime is a tenth of estimatedTime in whole
    /// seconds, so 70 s gives 7 s and 75 s also gives 7 s.
    /// </summary>
    public class EstimatedExerciseTimeData
    {
        public TimeSpan estimatedTime;
        public TimeSpan extraTime;

        public EstimatedExerciseTimeData(TimeSpan _estimatedTime, TimeSpan _extraTime)
        {
            this.estimatedTime = _estimatedTime;
            this.extraTime = _extraTime;
        }
    }

    /// <summary>
    /// One edit made in the activity text popup. targetStatement holds the statement's content
    /// before the edit, and newActivityText holds the whole rebuilt text right after it.
    /// SaveMatrixWithFile prints both into the change log.
    /// </summary>
    public class LogHistoryItem
    {
        public LogHistoryType logType;
        public string targetStatement;
        public string newActivityText;
        public string exerciseCode;
        public DateTime logTime;

        public LogHistoryItem(LogHistoryType _logType, string _targetStatement, string _newActivityText, string _exerciseCode, DateTime _logTime)
        {
            this.logType = _logType;
            this.targetStatement = _targetStatement;
            this.newActivityText = _newActivityText;
            this.exerciseCode = _exerciseCode;
            this.logTime = _logTime;
        }
    }

    public enum LogHistoryType
    {
        CREATE_EXERCISE_STATEMENT, MOVE_UP_EXERCISE_STATEMENT, MOVE_DOWN_EXERCISE_STATEMENT, DELETE_EXERCISE_STATEMENT, REMOVE_EXERCISE_RESTS, CHANGE_EXERCISE_STATEMENT
    }

    /// <summary>
    /// Edits accepted by SaveChangesForActivityEntries collect here until SaveMatrixWithFile writes
    /// them to the change log and clears the list. Loading a matrix also clears it.
    /// </summary>
    [SerializeField]
    public List<LogHistoryItem> activityEditsHistory;

    /// <summary>
    /// Edits made while the edit activity popup is open. They move into activityEditsHistory only
    /// when the popup is saved and the rebuilt text differs from the displayed text. Dismissing the
    /// popup leaves them in this list.
    /// </summary>
    [SerializeField]
    public List<LogHistoryItem> currentEditHistory;

    public Scrollbar editExerciseVerticalScrollbar;
    public TMP_InputField versionField;
    public TMP_InputField matrixNameField;
    public TMP_Dropdown selectActivityDropdown;
    public Button prevActivityButton;
    public Button nextActivityButton;

    public Button addNewExerciseButton;
    public Button searchModeButton;
    public Button allTimesButton;
    public Button saveMatrixButton;

    public TextMeshProUGUI displayExerciseID;
    public TMP_InputField displayExerciseLevelField;
    public TextMeshProUGUI displayActivityText;
    public Scrollbar displayActivityTextScrollbar;
    public TMP_InputField displayBrainSkillsTargetedField;
    public TMP_InputField displayNotesField;
    public TMP_InputField displayMovementTagField;
    /// <summary>
    /// Each transform must be named LowLevel, MediumLevel or HighLevel, because the difficulty data
    /// is matched by name. AddAllTimesReportText reads results at positions 0, 1 and 2 as low,
    /// medium and high.
    /// </summary>
    public Transform[] displayDifficultyDataLevels;

    public Toggle displayArmToggle;
    public Toggle displayLegToggle;
    public Toggle displayTrunkToggle;
    public Toggle displayHeadToggle;
    public Toggle displayEyesClosedToggle;
    public Toggle displaySittingToggle;
    public Toggle displayTableToggle;
    public Toggle displayChairToggle;
    public Toggle displayCupToggle;
    public Toggle displayPenToggle;
    public Toggle displayGymBallToggle;
    public Toggle displayWobbleboardToggle;

    public TMP_InputField displayChairPosField;
    public TMP_InputField displayBeanBagsField;
    public TMP_InputField displayPosterDataField;

    public Button displayRemoveExerciseButton;
    public Button displayAddPosterDataButton;
    public Button displayClearPosterDataButton;
    public Button displayEditActivityButton;

    public Transform textAlertPopup;

    public Transform addNewExercisePopup;
    public TextMeshProUGUI newCodeText;
    public Button addNewExercisePopupCreateButton;

    public Transform removeExercisePopup;
    public TextMeshProUGUI removeExerciseText;

    public Transform searchPopup;
    public TMP_InputField queryField;

    public Transform editErrorPopup;
    public TextMeshProUGUI editErrorPopupText;
    /// <summary>
    /// Set to the name of each field just before it is parsed, so the catch block in
    /// SaveActivityFieldData can report where parsing stopped.
    /// </summary>
    private string previousErrorArea;

    public Transform queryErrorPopup;
    public TextMeshProUGUI queryErrorPopupText;

    public Transform editActivityPopup;
    public Transform editActivityScrollContent;
    public Scrollbar editActivityVerticalScrollbar;
    /// <summary>
    /// False while fields are filled from data, so a SaveActivityFieldData call in that window
    /// returns without committing half-filled fields.
    /// </summary>
    bool triggerCheckboxChanges = true;
    /// <summary>
    /// False while PrevActivity or NextActivity change the dropdown value, so a GrabActivity call
    /// raised by that change does nothing, and the explicit call that follows runs once.
    /// </summary>
    bool triggerDropdownChanges = true;
    public TextMeshProUGUI editActivityPreviewActivityText;
    /// <summary>
    /// Shared working list. LoadActivityStatementsData fills it and the popup edits it, but every
    /// CalculateEstimatedExerciseTime call also refills it, so computing times replaces whatever
    /// statements were there.
    /// </summary>
    public List<ActivityStatement> activityStatements;

    public Transform allTimesPopup;
    public TextMeshProUGUI allTimesReportText;
    public Scrollbar allTimesVerticalScrollbar;

    //THIS IS THE MAIN ONE THAT GETS EDITED
    private ActivityMatrix_MELNETRA activityMatrixLoaded;

    //What it was previously. If this all of a sudden goes changed this means I forgot to change the version
    private string previouslyVersionLoadedOrSaved;

    /// <summary>
    /// Index into activityMatrixLoaded.activities of the activity shown, or -1 when "---" or
    /// nothing is selected. The dropdown position is this index plus one.
    /// </summary>
    private int currentIndexOfActivity = -1;

    private Texture2D buttonTex;
    /// <summary>
    /// Hotspot of the hand cursor within its texture.
    /// </summary>
    private Vector2 selectPointerPos = new Vector2(8, 0);

    /// <summary>
    /// When set, LoadMatrixWithFile reads the file as ActivityMatrix.Activitymatrix and converts it
    /// instead of reading the current layout directly.
    /// </summary>
    public bool reload_old = false;

    #region Unity Inherited Functions

    /// <summary>
    /// Starts with every control disabled. ChangeDataInteractability(false) never reads
    /// activityMatrixLoaded, so it can run before any matrix is loaded.
    /// </summary>
    private void Start()
    {
        MCP.ChangeDesktopWindow(Settings_Screen.ToggleState.LARGE);

        buttonTex = Resources.Load("Cursor/zingcursor_hand") as Texture2D;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        currentIndexOfActivity = -1;

        activityStatements = new List<ActivityStatement>();

        activityEditsHistory = new List<LogHistoryItem>();
        currentEditHistory = new List<LogHistoryItem>();

        ChangeDataInteractability(false);
    }

    /// <summary>
    /// Set when the last commit failed in the poster data field. It is cleared by the next commit
    /// that gets past the duplicate group check, and Update keeps the add and clear poster buttons
    /// off while it is set.
    /// </summary>
    private bool posterDataInvalid;
    private void Update()
    {
        // Shows the hand cursor while a 2D collider lies under the mouse and a matrix is loaded.
        // The zero-length raycast only tests that point.
        if (Physics2D.Raycast(new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y), Vector2.zero, 0) && activityMatrixLoaded != null)
        {
            Cursor.SetCursor(buttonTex, selectPointerPos, CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
        // Button states are recomputed every frame, so they follow loading and failed poster
        // commits without explicit calls.
        saveMatrixButton.interactable = activityMatrixLoaded != null;

        displayAddPosterDataButton.interactable = !posterDataInvalid && currentIndexOfActivity != -1 && activityMatrixLoaded != null;
        displayClearPosterDataButton.interactable = !posterDataInvalid && currentIndexOfActivity != -1 && activityMatrixLoaded != null;

    }
    #endregion

    #region Load, Select and Save Functions
    public void LoadMatrix()
    {
        LoadMatrixWithFile(FileDialog.OpenFilePanel("Load Activity Matrix", "", "txt"));
    }

    /// <summary>
    /// An empty path, which a cancelled dialog returns, skips reading. The reset below runs
    /// whenever activityMatrixLoaded is non-null afterwards, so it also runs for a matrix already
    /// in memory.
    /// </summary>
    private void LoadMatrixWithFile(string path)
    {
        List<string> lines = new List<string>();

        string fullLoadedFileText = "";

        if (path.Length != 0)
        {
            using (StreamReader sr = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read), System.Text.Encoding.UTF8))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }

            // Lines are joined with no separator, so the file's line breaks are dropped. JSON
            // needs no line breaks between its tokens.
            foreach (string l in lines)
            {
                fullLoadedFileText += l;
            }


            // reload_old converts an ActivityMatrix.Activitymatrix file into the
            // ActivityMatrix_MELNETRA layout. Fields that form lacks get defaults: bean bags 0, no gym
            // ball or wobbleboard, empty notes and no poster data.
            if (reload_old)
            {
                ActivityMatrix.Activitymatrix temp = JsonMapper.ToObject<ActivityMatrix.Activitymatrix>(fullLoadedFileText);

                activityMatrixLoaded = new ActivityMatrix_MELNETRA();
                activityMatrixLoaded.versionNumber = temp.versionNumber;
                activityMatrixLoaded.matrixName = temp.matrixName;
                activityMatrixLoaded.activities = new List<Activity_MELNETRA>();

                foreach (ActivityMatrix.Activity oldActivity in temp.activities)
                {
                    Activity_MELNETRA newActivity = new Activity_MELNETRA();

                    // Old activities with an empty id are left out of the converted matrix.
                    if (oldActivity.id.Length > 0)
                    {
                        newActivity.id = oldActivity.id;

                        Difficulty_Level_MELNETRA lowLevel = new Difficulty_Level_MELNETRA();
                        lowLevel.repetitions = oldActivity.lowLevel.repetitions;
                        lowLevel.repSeconds = oldActivity.lowLevel.repSeconds;
                        lowLevel.timeInSeconds = oldActivity.lowLevel.timeInSeconds;
                        lowLevel.restTimeInSeconds = oldActivity.lowLevel.restTimeInSeconds;
                        lowLevel.totalRepetitions = oldActivity.lowLevel.totalRepetitions;
                        newActivity.lowLevel = lowLevel;

                        Difficulty_Level_MELNETRA medLevel = new Difficulty_Level_MELNETRA();
                        medLevel.repetitions = oldActivity.medLevel.repetitions;
                        medLevel.repSeconds = oldActivity.medLevel.repSeconds;
                        medLevel.timeInSeconds = oldActivity.medLevel.timeInSeconds;
                        medLevel.restTimeInSeconds = oldActivity.medLevel.restTimeInSeconds;
                        medLevel.totalRepetitions = oldActivity.medLevel.totalRepetitions;
                        newActivity.medLevel = medLevel;

                        Difficulty_Level_MELNETRA highLevel = new Difficulty_Level_MELNETRA();
                        highLevel.repetitions = oldActivity.highLevel.repetitions;
                        highLevel.repSeconds = oldActivity.highLevel.repSeconds;
                        highLevel.timeInSeconds = oldActivity.highLevel.timeInSeconds;
                        highLevel.restTimeInSeconds = oldActivity.highLevel.restTimeInSeconds;
                        highLevel.totalRepetitions = oldActivity.highLevel.totalRepetitions;
                        newActivity.highLevel = highLevel;

                        Limbs_MELNETRA limbs = new Limbs_MELNETRA();
                        limbs.arms = oldActivity.limbs.arms;
                        limbs.legs = oldActivity.limbs.legs;
                        limbs.trunk = oldActivity.limbs.trunk;
                        limbs.head = oldActivity.limbs.head;
                        limbs.eyesClosed = oldActivity.limbs.eyesClosed;
                        limbs.sitting = oldActivity.limbs.sitting;
                        limbs.chairPos = oldActivity.limbs.chairPos;
                        limbs.table = oldActivity.limbs.table;
                        limbs.chair = oldActivity.limbs.chair;
                        limbs.cup = oldActivity.limbs.pen;
                        limbs.holdingPen = oldActivity.limbs.holdingPen;
                        limbs.beanBags = 0;
                        limbs.gymBall = false;
                        limbs.wobbleboard = false;
                        newActivity.limbs = limbs;

                        newActivity.activityText = oldActivity.activityText;
                        newActivity.movementTag = oldActivity.movementTag;
                        newActivity.level = oldActivity.level;
                        newActivity.brainSkillsTargeted = oldActivity.brainSkillsTargeted;
                        newActivity.notes = "";

                        newActivity.posterData = new List<PosterDataEntry_MELNETRA>();

                        activityMatrixLoaded.activities.Add(newActivity);
                    }
                }
            }
            else
            {
                // Reads the file directly in the ActivityMatrix_MELNETRA layout.
                activityMatrixLoaded = JsonMapper.ToObject<ActivityMatrix_MELNETRA>(fullLoadedFileText);
            }
        }

        if (activityMatrixLoaded != null)
        {
            // Records the loaded version so that SaveMatrix can require a different one.
            previouslyVersionLoadedOrSaved = activityMatrixLoaded.versionNumber;

            activityEditsHistory.Clear();
            currentEditHistory.Clear();

            versionField.interactable = true;
            ChangeDataInteractability(true);
            currentIndexOfActivity = -1;
            ClearActivityFields();
            // LoadVersion must run before LoadMatrixName, which builds the name from the version
            // field rather than from the stored matrixName.
            LoadVersion();
            LoadMatrixName();
            LoadActivityIDsIntoDropdown();
            // Position 0 is the "---" placeholder, so no activity is selected right after a load.
            selectActivityDropdown.value = 0;
        }
    }

    /// <summary>
    /// Rebuilds the dropdown as "---" followed by every activity id in list order. With placeOnCode
    /// it selects the last position holding that id. Without it, it reselects the previous caption
    /// if still present, or else position 0. afterRemove forces position 0. Example: ids A101 and
    /// B202 with placeOnCode B202 give the options ---, A101, B202 and select position 2.
    /// </summary>
    public void LoadActivityIDsIntoDropdown(string placeOnCode = null, bool afterRemove = false)
    {
        List<string> options = new List<string>();
        options.Add("---");
        // Both names refer to the same list, so the placeholder stays at index 0.
        List<string> acticityMatrixActivtyOptions = options;
        string prevcaption = selectActivityDropdown.captionText.text;
        foreach (Activity_MELNETRA activity in activityMatrixLoaded.activities)
        {
            acticityMatrixActivtyOptions.Add(activity.id);
        }

        int pos = 0;
        foreach (string str in acticityMatrixActivtyOptions)
        {
            if (placeOnCode != null) 
            {
                if (str == placeOnCode)
                {
                   pos = acticityMatrixActivtyOptions.IndexOf(str);
                }
            }
            else
            {
                if (str == prevcaption)
                {
                    pos = acticityMatrixActivtyOptions.IndexOf(str);
                    break;
                }
            }
        }

        selectActivityDropdown.ClearOptions();
        selectActivityDropdown.AddOptions(acticityMatrixActivtyOptions);
        selectActivityDropdown.value = afterRemove ? 0 : pos;
    }

    /// <summary>
    /// The version check compares the version already committed to the matrix with the one last
    /// loaded or saved. SaveVersion, which navigation and popups call, updates the committed
    /// version from the field. When the versions differ, the fields are committed once more, and a
    /// save dialog asks for the path unless that commit opened the edit error popup.
    /// </summary>
    public void SaveMatrix()
    {
        if (activityMatrixLoaded.versionNumber != previouslyVersionLoadedOrSaved)
        {
            SaveVersion();
            SaveMatrixName();
            SaveActivityFieldData();

            if (activityMatrixLoaded != null)
            {
                if (editErrorPopup.gameObject.activeInHierarchy)
                {

                }
                else
                {
                    // The dialog suggests the committed matrix name as the file name.
                    SaveMatrixWithFile(FileDialog.SaveFilePanel("Save Activity Matrix", "", activityMatrixLoaded.matrixName, "txt"));
                }
            }
        }
        else
        {
            // Saving stays blocked until a different version has been committed.
            OpenTextAlertPopup("VERSION NOT CHANGED", "Can not save! Version must be different to what was previously loaded or saved.\n" + "Previously loaded or saved: " + previouslyVersionLoadedOrSaved, "OK", () => DismissTextAlertPopup());          
        }
    }

    /// <summary>
    /// Serializes the whole matrix with LitJson. An empty path from a cancelled dialog writes
    /// nothing and keeps both the edit history and the previous version.
    /// </summary>
    private void SaveMatrixWithFile(string path)
    {
        string updatedJSONMatrication = JsonMapper.ToJson(activityMatrixLoaded);

        if (path.Length != 0)
        {
            File.WriteAllText(path, updatedJSONMatrication);

            // The change log is written only when accepted edits exist, and the history is cleared
            // only after the log is written. Each entry starts with day/month/year and the long
            // time string, followed by the log type, exercise code, old statement and full new
            // text.
            if (activityEditsHistory.Count > 0)
            {
                string logOfChanges = "";
                logOfChanges += "CURRENT VERSION: " + previouslyVersionLoadedOrSaved + "\n";
                logOfChanges += "NEW VERSION: " + activityMatrixLoaded.versionNumber + "\n";
                logOfChanges += "================\n";
                foreach (LogHistoryItem item in activityEditsHistory)
                {
                    logOfChanges += "[" + item.logTime.Day.ToString() + "/" + item.logTime.Month.ToString() + "/" + item.logTime.Year.ToString() +
                        " " + item.logTime.ToLongTimeString() + "]";

                    logOfChanges += " - LOG TYPE: " + item.logType.ToString() + "\n";
                    logOfChanges += "EXERCISE CODE: " + item.exerciseCode + "\n";
                    logOfChanges += "TARGET STATEMENT: " + item.targetStatement + "\n";
                    logOfChanges += "NEW ACTIVITY EXERCISE TEXT:\n" + item.newActivityText + "\n\n";
                }

                File.WriteAllText(path + "/../" + activityMatrixLoaded.matrixName + ".changeLog", logOfChanges);

                activityEditsHistory.Clear();
                currentEditHistory.Clear();
            }

            // From here on, the saved version is the one a later save must differ from.
            previouslyVersionLoadedOrSaved = activityMatrixLoaded.versionNumber;
        }
    }


    public void LoadVersion()
    {
        versionField.text = activityMatrixLoaded.versionNumber;
    }

    public void SaveVersion()
    {
        activityMatrixLoaded.versionNumber = versionField.text;
        // Saving the version also regenerates the matrix name from it. For version "12" the name
        // is "activitymatrix_v12_melnetra".
        matrixNameField.text = "activitymatrix_v" + versionField.text + "_melnetra";
        Debug.Log("VERSION SAVED");
    }

    /// <summary>
    /// The displayed name always comes from the version field. The stored matrixName changes only
    /// when SaveMatrixName commits the field.
    /// </summary>
    public void LoadMatrixName()
    {
        matrixNameField.text = "activitymatrix_v" + versionField.text + "_melnetra";
    }

    public void SaveMatrixName()
    {
        activityMatrixLoaded.matrixName = matrixNameField.text;
        Debug.Log("MATRIX NAME SAVED");
    }

    /// <summary>
    /// Commits version, name and activity fields first. A failed commit leaves the edit error popup
    /// open, and the move does not happen.
    /// </summary>
    public void PrevActivity()
    {
        SaveVersion();
        SaveMatrixName();
        SaveActivityFieldData();
        if (!(editErrorPopup.gameObject.activeInHierarchy))
        {
            // GrabActivity below recomputes currentIndexOfActivity from the dropdown caption, so
            // this value is replaced by the index of the selected id.
            if (currentIndexOfActivity == 1)
            {
                currentIndexOfActivity = -1;
            }
            else
            {
                currentIndexOfActivity--;
            }

            // With the flag off, any GrabActivity call raised by the value change returns at once,
            // so the explicit call below is the one that loads the activity.
            triggerDropdownChanges = false;

            selectActivityDropdown.value--;

            triggerDropdownChanges = true;

            GrabActivity();
        }
    }

    /// <summary>
    /// Same as PrevActivity, but steps the dropdown forward one position.
    /// </summary>
    public void NextActivity()
    {
        SaveVersion();
        SaveMatrixName();
        SaveActivityFieldData();
        if (!(editErrorPopup.gameObject.activeInHierarchy))
        {
            if (currentIndexOfActivity == -1)
            {
                currentIndexOfActivity = 1;
            }
            else
            {
                currentIndexOfActivity++;
            }

            triggerDropdownChanges = false;

            selectActivityDropdown.value++;

            triggerDropdownChanges = true;

            GrabActivity();
        }
    }

    /*
    Called from dropdown list
    */
    public void GrabActivity()
    {
        // Looks up the activity whose id equals the dropdown caption, and the first match sets
        // currentIndexOfActivity and loads its fields. The "---" caption, or an id with no match,
        // leaves the index at -1 and clears the fields.
        if (triggerDropdownChanges)
        {
            currentIndexOfActivity = -1;
            displayActivityTextScrollbar.value = 1.0f;

            if (activityMatrixLoaded != null)
            {
                foreach (Activity_MELNETRA activity in activityMatrixLoaded.activities)
                {
                    if (activity.id == selectActivityDropdown.captionText.text)
                    {
                        currentIndexOfActivity = activityMatrixLoaded.activities.IndexOf(activity);
                        ChangeDataInteractability(true);
                        LoadActivityFieldData();
                        break;
                    }
                }

                if (currentIndexOfActivity == -1)
                {
                    ClearActivityFields();
                }
            }
            else
            {
                ClearActivityFields();
            }

            editExerciseVerticalScrollbar.value = 1.0f;
            // Runs after the index is known, so the previous and next buttons and the detail
            // fields match the new selection.
            ChangeDataInteractability(true);
        }
    }

    /// <summary>
    /// Empties every detail field with triggerCheckboxChanges off, so a SaveActivityFieldData call
    /// during the reset cannot write the blanks into the matrix.
    /// </summary>
    public void ClearActivityFields()
    {
        triggerCheckboxChanges = false;
        displayExerciseID.text = "-----";
        displayExerciseLevelField.text = "";
        displayActivityText.text = "";
        displayBrainSkillsTargetedField.text = "";
        displayNotesField.text = "";
        displayMovementTagField.text = "";

        displayArmToggle.isOn = false;
        displayLegToggle.isOn = false;
        displayTrunkToggle.isOn = false;
        displayHeadToggle.isOn = false;
        displayEyesClosedToggle.isOn = false;
        displaySittingToggle.isOn = false;
        displayTableToggle.isOn = false;
        displayChairToggle.isOn = false;
        displayChairPosField.text = "";
        displayCupToggle.isOn = false;
        displayPenToggle.isOn = false;
        displayBeanBagsField.text = "";
        displayGymBallToggle.isOn = false;
        displayWobbleboardToggle.isOn = false;

        displayPosterDataField.text = "";

        foreach (Transform difficultyLevel in displayDifficultyDataLevels)
        {
            foreach (TMP_InputField inputField in difficultyLevel.GetComponentsInChildren<TMP_InputField>())
            {
                inputField.text = "";
            }

            foreach (TextMeshProUGUI text in difficultyLevel.GetComponentsInChildren<TextMeshProUGUI>())
            {
                // Only the text named EstimatedTimeText is cleared, so other labels under the
                // level keep their text.
                if (text.transform.name == "EstimatedTimeText")
                {
                    text.text = "";
                }
            }

        }
        triggerCheckboxChanges = true;
    }

    /// <summary>
    /// Copies the selected activity into the fields, or clears the fields when the index is -1. The
    /// flag is held off throughout for the same reason as in ClearActivityFields.
    /// </summary>
    public void LoadActivityFieldData()
    {
        if (currentIndexOfActivity != -1)
        {
            triggerCheckboxChanges = false;
            Activity_MELNETRA selectedActivity = activityMatrixLoaded.activities[currentIndexOfActivity];

            displayExerciseID.text = selectedActivity.id;
            displayExerciseLevelField.text = selectedActivity.level.ToString();
            // Stored "*\n" breaks become blank lines for display, and SaveActivityFieldData turns
            // "\n\n" back into "*\n". Example: "Hop*\nRest" shows as "Hop\n\nRest".
            displayActivityText.text = selectedActivity.activityText.Replace("*\n", "\n\n");
            displayBrainSkillsTargetedField.text = selectedActivity.brainSkillsTargeted;
            displayNotesField.text = selectedActivity.notes;
            displayMovementTagField.text = selectedActivity.movementTag;

            displayArmToggle.isOn = selectedActivity.limbs.arms;
            displayLegToggle.isOn = selectedActivity.limbs.legs;
            displayTrunkToggle.isOn = selectedActivity.limbs.trunk;
            displayHeadToggle.isOn = selectedActivity.limbs.head;
            displayEyesClosedToggle.isOn = selectedActivity.limbs.eyesClosed;
            displaySittingToggle.isOn = selectedActivity.limbs.sitting;
            displayTableToggle.isOn = selectedActivity.limbs.table;
            displayChairToggle.isOn = selectedActivity.limbs.chair;
            displayChairPosField.text = selectedActivity.limbs.chairPos.ToString();
            displayCupToggle.isOn = selectedActivity.limbs.cup;
            displayPenToggle.isOn = selectedActivity.limbs.holdingPen;
            displayBeanBagsField.text = selectedActivity.limbs.beanBags.ToString();
            displayGymBallToggle.isOn = selectedActivity.limbs.gymBall;
            displayWobbleboardToggle.isOn = selectedActivity.limbs.wobbleboard;

            // Poster data is shown as JSON text that SaveActivityFieldData parses back. An empty
            // list shows as [].
            displayPosterDataField.text = JsonMapper.ToJson(selectedActivity.posterData);

            foreach (Transform difficultyLevel in displayDifficultyDataLevels)
            {
                LoadDifficultyData(selectedActivity, difficultyLevel);
            }

            // Fills each level's EstimatedTimeText. This also refills activityStatements from the
            // activity's stored text.
            CalculateActivityEstimatedExerciseTimes(selectedActivity);
            triggerCheckboxChanges = true;
        }
        else
        {
            ClearActivityFields();
        }
    }

    /// <summary>
    /// Maps a level transform's name to the matching difficulty. Any other name returns null, which
    /// LoadDifficultyData skips.
    /// </summary>
    public Difficulty_Level_MELNETRA GetDifficultyLevelViaName(Activity_MELNETRA currentActivity, string name)
    {
        Difficulty_Level_MELNETRA level = null;

        if (name == "LowLevel")
        {
            level = currentActivity.lowLevel;
        }
        else if (name == "MediumLevel")
        {
            level = currentActivity.medLevel;
        }
        else if (name == "HighLevel")
        {
            level = currentActivity.highLevel;
        }

        return level;
    }

    /// <summary>
    /// Copies one level's five strings into the child input fields found by name. The transform
    /// must contain RepsField, TimeField, RestTimeField, RepSecsField and TotalRepsField.
    /// </summary>
    public void LoadDifficultyData(Activity_MELNETRA currentActivity, Transform level)
    {
        Difficulty_Level_MELNETRA difficultyLevel = GetDifficultyLevelViaName(currentActivity, level.name);

        if (difficultyLevel != null)
        {
            level.Find("RepsField").GetComponent<TMP_InputField>().text = difficultyLevel.repetitions;
            level.Find("TimeField").GetComponent<TMP_InputField>().text = difficultyLevel.timeInSeconds;
            level.Find("RestTimeField").GetComponent<TMP_InputField>().text = difficultyLevel.restTimeInSeconds;
            level.Find("RepSecsField").GetComponent<TMP_InputField>().text = difficultyLevel.repSeconds;
            level.Find("TotalRepsField").GetComponent<TMP_InputField>().text = difficultyLevel.totalRepetitions;
        }
    }

    /// <summary>
    /// Writes minutes and seconds for each level and omits minutes when they are zero.
    /// TimeSpan.Minutes holds only the 0–59 part, so 70 s reads "1m 10s", 45 s reads "45s", and
    /// whole hours are not shown.
    /// </summary>
    public void CalculateActivityEstimatedExerciseTimes(Activity_MELNETRA currentActivity)
    {
        foreach (Transform difficultyLevel in displayDifficultyDataLevels)
        {
            Difficulty_Level_MELNETRA difficultyData = GetDifficultyLevelViaName(currentActivity, difficultyLevel.name);
            EstimatedExerciseTimeData data = CalculateEstimatedExerciseTime(currentActivity, difficultyData);
            difficultyLevel.Find("EstimatedTimeText").GetComponent<TextMeshProUGUI>().text = (data.estimatedTime.Minutes > 0 ? data.estimatedTime.Minutes.ToString() + "m " : "") + data.estimatedTime.Seconds.ToString() + "s";
        }
    }

    /// <summary>
    /// Reparses the activity's stored text into activityStatements. For each of totalRepetitions
    /// sets, it adds timeInSeconds per TIME or REPSEC_TIME statement, repetitions as seconds per
    /// REPS or REPSEC_REPS statement, and restTimeInSeconds per REST statement; WITHIN_GROUP and
    /// TOTREPS add nothing. Example with the low-level defaults from CreateNewExercise: one TIME
    /// and one REST statement give 30 + 5 = 35 s per set, so 2 sets give 70 s and extraTime 7 s.
    /// </summary>
    public EstimatedExerciseTimeData CalculateEstimatedExerciseTime(Activity_MELNETRA currentActivity, Difficulty_Level_MELNETRA neededLevel)
    {
        TimeSpan estimatedTime = new TimeSpan(0, 0, 0, 0);

        LoadActivityStatementsData(currentActivity.activityText.Replace("*\n", "\n\n"));

        // Int32.Parse throws on an empty or non-numeric totalRepetitions. A value of 0 or less
        // runs no sets and gives zero time.
        for (int set = 0; set < Int32.Parse(neededLevel.totalRepetitions); set++)
        {
            foreach (ActivityStatement statement in activityStatements)
            {
                if (statement.statementType == ActivityStatementType.TIME_GROUP || statement.statementType == ActivityStatementType.REPSEC_TIME_GROUP)
                {
                    estimatedTime = estimatedTime.Add(new TimeSpan(0, 0, 0, Int32.Parse(neededLevel.timeInSeconds)));
                }
                else if (statement.statementType == ActivityStatementType.REPS_GROUP || statement.statementType == ActivityStatementType.REPSEC_REPS_GROUP)
                {
                    estimatedTime = estimatedTime.Add(new TimeSpan(0, 0, 0, Int32.Parse(neededLevel.repetitions)));
                }
                else if (statement.statementType == ActivityStatementType.REST_GROUP)
                {
                    estimatedTime = estimatedTime.Add(new TimeSpan(0, 0, 0, Int32.Parse(neededLevel.restTimeInSeconds)));
                }
            }
        }

        TimeSpan extraTime = new TimeSpan(0, 0, 0, 0);
        extraTime = extraTime.Add(new TimeSpan(0, 0, 0, (int)estimatedTime.TotalSeconds / 10));

        return new EstimatedExerciseTimeData(estimatedTime, extraTime);
    }

    /// <summary>
    /// Parses the number fields and the poster data before assigning anything, so a failure there
    /// leaves the activity unchanged. The difficulty levels are written afterwards, one level at a
    /// time, so a failure in a later level keeps the activity fields and any earlier levels already
    /// written. Any exception is logged and shown in the edit error popup with the failing field's
    /// name, and callers check that popup before they continue.
    /// </summary>
    public void SaveActivityFieldData()
    {
        if (triggerCheckboxChanges)
        {
            if (currentIndexOfActivity != -1)
            {
                try
                {
                    Activity_MELNETRA selectedActivity = activityMatrixLoaded.activities[currentIndexOfActivity];

                    //Check if level is ints
                    previousErrorArea = displayExerciseLevelField.name;
                    int level = Int32.Parse(displayExerciseLevelField.text);

                    //Check if chair pos field is int
                    previousErrorArea = displayChairPosField.name;
                    int chairPos = Int32.Parse(displayChairPosField.text);

                    //Check if bean bags field is int
                    previousErrorArea = displayBeanBagsField.name;
                    int beanBags = Int32.Parse(displayBeanBagsField.text);

                    previousErrorArea = displayPosterDataField.name;
                    // An empty field is also set to [] in the UI, so it parses to an empty list.
                    if (displayPosterDataField.text.Length == 0)
                    {
                        displayPosterDataField.text = "[]";
                    }
                    List<PosterDataEntry_MELNETRA> posterDataList = JsonMapper.ToObject<List<PosterDataEntry_MELNETRA>>(displayPosterDataField.text);

                    // Each group_no may occur only once. A repeat throws, and the catch block then
                    // reports the poster data field as the failing area.
                    List<int> groupNos = new List<int>();
                    foreach (PosterDataEntry_MELNETRA data in posterDataList)
                    {
                        if (!(groupNos.Contains(data.group_no)))
                        {
                            groupNos.Add(data.group_no);
                        }
                        else
                        {
                            throw new Exception("Duplicate group numbers in poster data");
                        }
                    }
                    posterDataInvalid = false;
                    selectedActivity.level = level;
                    // Blank lines become "*\n" for storage, and single line breaks are kept as
                    // they are.
                    selectedActivity.activityText = displayActivityText.text.Replace("\n\n", "*\n");
                    selectedActivity.brainSkillsTargeted = displayBrainSkillsTargetedField.text;
                    selectedActivity.notes = displayNotesField.text;
                    selectedActivity.movementTag = displayMovementTagField.text;

                    selectedActivity.limbs.arms = displayArmToggle.isOn;
                    selectedActivity.limbs.legs = displayLegToggle.isOn;
                    selectedActivity.limbs.trunk = displayTrunkToggle.isOn;
                    selectedActivity.limbs.head = displayHeadToggle.isOn;
                    selectedActivity.limbs.eyesClosed = displayEyesClosedToggle.isOn;
                    selectedActivity.limbs.sitting = displaySittingToggle.isOn;
                    selectedActivity.limbs.table = displayTableToggle.isOn;
                    selectedActivity.limbs.chair = displayChairToggle.isOn;
                    selectedActivity.limbs.chairPos = chairPos;
                    selectedActivity.limbs.cup = displayCupToggle.isOn;
                    selectedActivity.limbs.holdingPen = displayPenToggle.isOn;
                    selectedActivity.limbs.beanBags = beanBags;
                    selectedActivity.limbs.gymBall = displayGymBallToggle.isOn;
                    selectedActivity.limbs.wobbleboard = displayWobbleboardToggle.isOn;

                    selectedActivity.posterData = posterDataList;

                    foreach (Transform difficultyLevel in displayDifficultyDataLevels)
                    {
                        SaveDifficultyData(selectedActivity, difficultyLevel);
                    }

                    // Recomputes the times with the new values, which also refills
                    // activityStatements from the committed text.
                    CalculateActivityEstimatedExerciseTimes(selectedActivity);

                    Debug.Log("ACTIVITY DATA SAVED");
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message + ", " + e.StackTrace);
                    SetEditError("COULD NOT SAVE!\n\n" + e.Message + "\n" + e.TargetSite + "\n" + "Edit Error Location: " + previousErrorArea);
                    
                    // The comparison uses the GameObject name, so posterDataInvalid is set only
                    // when the poster data field has exactly this name.
                    if (previousErrorArea == "PosterDataInputField")
                    {
                        posterDataInvalid = true;
                    }

                    EnableEditErrorPopup();
                }
            }
        }
    }

    /// <summary>
    /// Each field is either empty, which stores "", or parsed and written back as integer text, so
    /// "007" is stored as "7". All five fields are parsed before the level is written, so a bad
    /// field leaves this level unchanged. previousErrorArea combines the level and field names, as
    /// in MediumLevelTimeField.
    /// </summary>
    public void SaveDifficultyData(Activity_MELNETRA currentActivity, Transform level)
    {

        //Ensures string is valid is an int string
        previousErrorArea = level.name + "RepsField";
        string repsText = level.Find("RepsField").GetComponent<TMP_InputField>().text.Length > 0 ? Int32.Parse(level.Find("RepsField").GetComponent<TMP_InputField>().text).ToString() : "";

        previousErrorArea = level.name + "TimeField";
        string timeInSecsText = level.Find("TimeField").GetComponent<TMP_InputField>().text.Length > 0 ? Int32.Parse(level.Find("TimeField").GetComponent<TMP_InputField>().text).ToString() : ""; ;

        previousErrorArea = level.name + "RestTimeField";
        string restTimeText = level.Find("RestTimeField").GetComponent<TMP_InputField>().text.Length > 0 ? Int32.Parse(level.Find("RestTimeField").GetComponent<TMP_InputField>().text).ToString() : "";

        previousErrorArea = level.name + "RepSecsField";
        string repSecsText = level.Find("RepSecsField").GetComponent<TMP_InputField>().text.Length > 0 ? Int32.Parse(level.Find("RepSecsField").GetComponent<TMP_InputField>().text).ToString() : "";

        previousErrorArea = level.name + "TotalRepsField";
        string totalRepsText = level.Find("TotalRepsField").GetComponent<TMP_InputField>().text.Length > 0 ? Int32.Parse(level.Find("TotalRepsField").GetComponent<TMP_InputField>().text).ToString() : "";

        // Same name mapping as GetDifficultyLevelViaName. An unmatched name parses the fields but
        // writes nothing.
        Difficulty_Level_MELNETRA difficultyData = null;

        if (level.name == "LowLevel")
        {
            difficultyData = currentActivity.lowLevel;
        }
        else if (level.name == "MediumLevel")
        {
            difficultyData = currentActivity.medLevel;
        }
        else if (level.name == "HighLevel")
        {
            difficultyData = currentActivity.highLevel;
        }


        if (difficultyData != null)
        {
            difficultyData.repetitions = repsText;
            difficultyData.timeInSeconds = timeInSecsText;
            difficultyData.restTimeInSeconds = restTimeText;
            difficultyData.repSeconds = repSecsText;
            difficultyData.totalRepetitions = totalRepsText;
        }

        Debug.Log(level.name.ToUpper() + " DIFFICULTY DATA SAVED");
    }

    #endregion

    #region Data Interactability State
    /// <summary>
    /// The top controls follow the flag directly. When enabled, the previous button is off on "---"
    /// and the next button is off on the last activity; with 3 activities and index 2, previous is
    /// on and next is off. The detail fields are enabled only when an activity is selected and the
    /// flag is true, and otherwise all of them are disabled and the text pane is greyed.
    /// </summary>
    public void ChangeDataInteractability(bool interactable)
    {
        editExerciseVerticalScrollbar.interactable = interactable;
        versionField.interactable = interactable;
        matrixNameField.interactable = interactable;
        selectActivityDropdown.interactable = interactable;

        if (interactable)
        {
            // Index -1 is tested first, so activities is read only once an activity is selected.
            if (currentIndexOfActivity == -1)
            {
                prevActivityButton.interactable = false;
                nextActivityButton.interactable = true;
            }
            else if (currentIndexOfActivity == activityMatrixLoaded.activities.Count - 1)
            {
                prevActivityButton.interactable = true;
                nextActivityButton.interactable = false;
            }
            else
            {
                prevActivityButton.interactable = true;
                nextActivityButton.interactable = true;
            }
        }
        else
        {
            prevActivityButton.interactable = interactable;
            nextActivityButton.interactable = interactable;
        }

        addNewExerciseButton.interactable = interactable;
        searchModeButton.interactable = interactable;
        allTimesButton.interactable = interactable;

        if (currentIndexOfActivity != -1 && interactable)
        {
            displayExerciseLevelField.interactable = interactable;
            displayActivityTextScrollbar.interactable = interactable;

            // The text pane's parent image is white when editable and light grey otherwise.
            displayActivityTextScrollbar.transform.parent.GetComponent<Image>().color = interactable ? Color.white : new Color(0.84313726f, 0.84313726f, 0.84313726f, 1);

            displayBrainSkillsTargetedField.interactable = interactable;
            displayNotesField.interactable = interactable;
            displayMovementTagField.interactable = interactable;

            displayArmToggle.interactable = interactable;
            displayLegToggle.interactable = interactable;
            displayTrunkToggle.interactable = interactable;
            displayHeadToggle.interactable = interactable;
            displayEyesClosedToggle.interactable = interactable;
            displaySittingToggle.interactable = interactable;
            displayTableToggle.interactable = interactable;
            displayChairToggle.interactable = interactable;
            displayChairPosField.interactable = interactable;
            displayCupToggle.interactable = interactable;
            displayPenToggle.interactable = interactable;
            displayBeanBagsField.interactable = interactable;
            displayGymBallToggle.interactable = interactable;
            displayWobbleboardToggle.interactable = interactable;
            displayPosterDataField.interactable = interactable;
            displayRemoveExerciseButton.interactable = interactable;
            displayEditActivityButton.interactable = interactable;
        }
        else
        {
            // This branch also covers an enabled editor with no selection, and it turns the
            // vertical scrollbar back off even though it was enabled above.
            editExerciseVerticalScrollbar.interactable = false;
            displayExerciseLevelField.interactable = false;
            displayActivityTextScrollbar.interactable = false;

            displayActivityTextScrollbar.transform.parent.GetComponent<Image>().color = new Color(0.84313726f, 0.84313726f, 0.84313726f, 1);

            displayBrainSkillsTargetedField.interactable = false;
            displayNotesField.interactable = false;
            displayMovementTagField.interactable = false;

            displayArmToggle.interactable = false;
            displayLegToggle.interactable = false;
            displayTrunkToggle.interactable = false;
            displayHeadToggle.interactable = false;
            displayEyesClosedToggle.interactable = false;
            displaySittingToggle.interactable = false;
            displayTableToggle.interactable = false;
            displayChairToggle.interactable = false;
            displayChairPosField.interactable = false;
            displayCupToggle.interactable = false;
            displayPenToggle.interactable = false;
            displayBeanBagsField.interactable = false;
            displayGymBallToggle.interactable = false;
            displayWobbleboardToggle.interactable = false;
            displayPosterDataField.interactable = false;
            displayRemoveExerciseButton.interactable = false;
            displayEditActivityButton.interactable = false;
        }

        ChangeDifficultyDataInteractability(interactable);
    }

    /*Change difficuly data interactability*/
    private void ChangeDifficultyDataInteractability(bool interactable)
    {
        TMP_InputField[] difficultyInputFields;

        foreach (Transform difficultyLevel in displayDifficultyDataLevels)
        {
            difficultyInputFields = difficultyLevel.GetComponentsInChildren<TMP_InputField>();

            if (currentIndexOfActivity != -1 && interactable)
            {
                foreach (TMP_InputField inputField in difficultyInputFields)
                {
                    inputField.interactable = interactable;
                }
            }
            else
            {
                foreach (TMP_InputField inputField in difficultyInputFields)
                {
                    inputField.interactable = false;
                }
            }
        }
    }
    #endregion

    #region Creating/Deleting Popup/Exercise
    /// <summary>
    /// Linear scan for an exact, case-sensitive id match.
    /// </summary>
    private bool DoesExerciseExist(string exerciseCode)
    {
        bool doesExist = false;

        foreach (Activity_MELNETRA activity in activityMatrixLoaded.activities)
        {
            if (activity.id == exerciseCode)
            {
                doesExist = true;
                break;
            }
        }

        return doesExist;
    }

    /// <summary>
    /// Commits first. The popup opens only if the commit did not raise the edit error popup.
    /// </summary>
    public void EnableAddNewExercisePopup()
    {
        SaveVersion();
        SaveMatrixName();
        SaveActivityFieldData();
        if (!(editErrorPopup.gameObject.activeInHierarchy))
        {
            ChangeDataInteractability(false);
            addNewExercisePopup.gameObject.SetActive(true);
        }
    }

    public void DismissAddNewExercisePopup()
    {
        // The create button stays off until SelectNewExercise finds a free code.
        addNewExercisePopupCreateButton.interactable = false;
        newCodeText.text = "";
        addNewExercisePopup.gameObject.SetActive(false);
        ChangeDataInteractability(true);
    }

    /// <summary>
    /// Builds a code from the given letter and a random number, retrying until no activity has that
    /// code. Example: letter "A" may give "A417".
    /// </summary>
    public void SelectNewExercise(string letter)
    {
        bool found = false;
        while (!found)
        {
            // The int overload of Random.Range excludes its upper bound, so the number is 100 to
            // 998.
            int number = UnityEngine.Random.Range(100, 999);

            string testCode = letter + number.ToString();

            if (!DoesExerciseExist(testCode))
            {
                newCodeText.text = testCode;
                addNewExercisePopupCreateButton.interactable = true;
                found = true;
            }
        }
    }

    /// <summary>
    /// Adds an activity with the code shown in newCodeText and default values: times of 30, 40 and
    /// 50 s by level, 5 s of rest, 2 sets and empty reps fields. Its text has three paragraphs: a
    /// timed statement, a rest and the closing totreps marker. Then it rebuilds the dropdown on the
    /// new code, loads the activity and closes the popup.
    /// </summary>
    public void CreateNewExercise()
    {
        Activity_MELNETRA newActivity = new Activity_MELNETRA();
        newActivity.id = newCodeText.text;

        Difficulty_Level_MELNETRA lowLevel = new Difficulty_Level_MELNETRA();
        lowLevel.repetitions = "";
        lowLevel.repSeconds = "";
        lowLevel.timeInSeconds = "30";
        lowLevel.restTimeInSeconds = "5";
        lowLevel.totalRepetitions = "2";
        newActivity.lowLevel = lowLevel;

        Difficulty_Level_MELNETRA medLevel = new Difficulty_Level_MELNETRA();
        medLevel.repetitions = "";
        medLevel.repSeconds = "";
        medLevel.timeInSeconds = "40";
        medLevel.restTimeInSeconds = "5";
        medLevel.totalRepetitions = "2";
        newActivity.medLevel = medLevel;

        Difficulty_Level_MELNETRA highLevel = new Difficulty_Level_MELNETRA();
        highLevel.repetitions = "";
        highLevel.repSeconds = "";
        highLevel.timeInSeconds = "50";
        highLevel.restTimeInSeconds = "5";
        highLevel.totalRepetitions = "2";
        newActivity.highLevel = highLevel;

        Limbs_MELNETRA limbs = new Limbs_MELNETRA();
        limbs.arms = false;
        limbs.legs = false;
        limbs.trunk = false;
        limbs.head = false;
        limbs.eyesClosed = false;
        limbs.sitting = false;
        limbs.chairPos = 0;
        limbs.table = false;
        limbs.chair = false;
        limbs.cup = false;
        limbs.holdingPen = false;
        limbs.beanBags = 0;
        limbs.gymBall = false;
        limbs.wobbleboard = false;
        newActivity.limbs = limbs;

        newActivity.activityText = "Example text.<time><group>*\nRest<rest><group>*\n<totreps><group>";
        newActivity.movementTag = "Movement Tag";
        newActivity.level = 1;
        newActivity.brainSkillsTargeted = "Skill.Skill 2.";
        newActivity.notes = "";

        newActivity.posterData = new List<PosterDataEntry_MELNETRA>();

        activityMatrixLoaded.activities.Add(newActivity);

        LoadActivityIDsIntoDropdown(newCodeText.text);
        // GrabActivity reads the caption that the rebuilt dropdown now shows, so it must follow
        // LoadActivityIDsIntoDropdown.
        GrabActivity();
        DismissAddNewExercisePopup();
    }

    /// <summary>
    /// Commits first, then names the selected activity in the confirmation text. It indexes with
    /// currentIndexOfActivity, so an activity must be selected.
    /// </summary>
    public void EnableRemoveExercisePopup()
    {
        SaveVersion();
        SaveMatrixName();
        SaveActivityFieldData();
        if (!(editErrorPopup.gameObject.activeInHierarchy))
        {
            ChangeDataInteractability(false);
            removeExercisePopup.gameObject.SetActive(true);
            removeExerciseText.text = "Are you sure you want to remove " + activityMatrixLoaded.activities[currentIndexOfActivity].id + "?";
        }
    }

    public void DismissRemoveExercisePopup()
    {
        removeExercisePopup.gameObject.SetActive(false);
        ChangeDataInteractability(true);
    }

    public void RemoveExercise()
    {
        // Uses the same index that the confirmation text named. The dropdown is then rebuilt on
        // "---" with nothing selected.
        activityMatrixLoaded.activities.RemoveAt(currentIndexOfActivity);
        currentIndexOfActivity = -1;
        LoadActivityIDsIntoDropdown(null, true);
        DismissRemoveExercisePopup();
    }
    #endregion

    #region Search Popup
    /// <summary>
    /// Commits first, and opens the search popup only if no edit error resulted.
    /// </summary>
    public void EnableSearchPopup()
    {
        SaveVersion();
        SaveMatrixName();
        SaveActivityFieldData();
        if (!(editErrorPopup.gameObject.activeInHierarchy))
        {
            ChangeDataInteractability(false);
            searchPopup.gameObject.SetActive(true);
        }
    }

    public void DismissSearchPopup()
    {
        searchPopup.gameObject.SetActive(false);
        ChangeDataInteractability(true);
    }

    /// <summary>
    /// Hands the query to the ActivityMatrixEditor_Search component on the same GameObject.
    /// </summary>
    public void QuerySearch()
    {
        GetComponent<ActivityMatrixEditor_Search>().QuerySearch(queryField.text);
    }

    public void ClearSearch()
    {
        queryField.text = "";
        GetComponent<ActivityMatrixEditor_Search>().ClearSearch();
    }

    #endregion

    #region Edit Error

    /// <summary>
    /// Every commit-then-act method checks whether this popup is active. It stays open until
    /// DismissEditErrorPopup, which also clears the text and the error area.
    /// </summary>
    public void EnableEditErrorPopup()
    {
        ChangeDataInteractability(false);
        editErrorPopup.gameObject.SetActive(true);
    }

    public void DismissEditErrorPopup()
    {
        editErrorPopup.gameObject.SetActive(false);
        editErrorPopupText.text = "";
        previousErrorArea = "";
        ChangeDataInteractability(true);
    }

    public void SetEditError(string text)
    {
        editErrorPopupText.text = text;
    }

    #endregion

    #region Query Error

    public void EnableQueryErrorPopup()
    {
        ChangeDataInteractability(false);
        queryErrorPopup.gameObject.SetActive(true);
    }

    public void DismissQueryErrorPopup()
    {
        ChangeDataInteractability(true);
        queryErrorPopup.gameObject.SetActive(false);
        queryErrorPopupText.text = "";
    }

    public void SetQueryError(string text)
    {
        queryErrorPopupText.text = text;
    }

    #endregion

    #region Edit Activity Text Popup
    /// <summary>
    /// Commits, splits the displayed activity text into statements, builds one row per statement
    /// and labels the groups, in that order. UpdateAllGroupLabels finds each row by its statement's
    /// index.
    /// </summary>
    public void EnableEditActivityPopup()
    {
        SaveVersion();
        SaveMatrixName();
        SaveActivityFieldData();
        if (!(editErrorPopup.gameObject.activeInHierarchy))
        {
            ChangeDataInteractability(false);
            editActivityVerticalScrollbar.value = 1.0f;
            LoadActivityStatementsData();
            LoadActivityEditEntries();
            UpdateAllGroupLabels();
            editActivityPopup.gameObject.SetActive(true);
        }
    }

    public void DismissEditActivityPopup()
    {
        ChangeDataInteractability(true);
        ClearActivityEditEntries();
        editActivityVerticalScrollbar.value = 1.0f;
        editActivityPopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the children still count until then.
    /// </summary>
    public void ClearActivityEditEntries()
    {
        for (int i = 0; i < editActivityScrollContent.childCount; i++)
        {
            Destroy(editActivityScrollContent.GetChild(i).gameObject);
        }
    }

    //If called with no parameters, loads activity data from the activity that is current 
    //into lists activityStatements with statement data
    public void LoadActivityStatementsData(string specificActivityText = null)
    {
        // With no text passed and no selected activity, the list is left empty.
        activityStatements.Clear();

        if (specificActivityText != null || currentIndexOfActivity != -1)
        {
            // Paragraphs are separated by blank lines, and empty pieces between consecutive
            // separators are dropped.
            string[] splitActivityText = (specificActivityText != null ? specificActivityText : displayActivityText.text)
                .Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);

            // A group closes with each paragraph that contains <group>, and no new group opens
            // after the last paragraph. The groups are then flattened group by group into
            // activityStatements.
            Dictionary<int, List<string>> groupStatements = new Dictionary<int, List<string>>();

            int currentGroup = 0;
            groupStatements.Add(0, new List<string>());
            for (int i = 0; i < splitActivityText.Length; i++)
            {
                groupStatements[currentGroup].Add(splitActivityText[i]);

                if (splitActivityText[i].Contains("<group>"))
                {
                    if (i != splitActivityText.Length - 1)
                    {
                        currentGroup++;
                        groupStatements.Add(currentGroup, new List<string>());
                    }
                }
            }

            activityStatements.Clear();

            foreach (KeyValuePair<int, List<string>> group in groupStatements)
            {
                foreach (string entry in group.Value)
                {
                    ActivityStatement newStatement = new ActivityStatement();
                    newStatement.content = "";
                    // The longer markers are tested first because <time><group> and <reps><group>
                    // also occur inside the repsec forms. Example: "Hold<repsec><time><group>"
                    // becomes REPSEC_TIME_GROUP with content "Hold". A paragraph with no known
                    // marker becomes WITHIN_GROUP and keeps its full text.
                    if (entry.Contains("<repsec><time><group>"))
                    {
                        newStatement.statementType = ActivityStatementType.REPSEC_TIME_GROUP;
                        newStatement.content = entry.Replace("<repsec><time><group>", ""); 
                    }
                    else if (entry.Contains("<repsec><reps><group>"))
                    {
                        newStatement.statementType = ActivityStatementType.REPSEC_REPS_GROUP;
                        newStatement.content = entry.Replace("<repsec><reps><group>", "");
                    }
                    else if (entry.Contains("<reps><group>"))
                    {
                        newStatement.statementType = ActivityStatementType.REPS_GROUP;
                        newStatement.content = entry.Replace("<reps><group>", "");
                    }
                    else if (entry.Contains("<time><group>"))
                    {
                        newStatement.statementType = ActivityStatementType.TIME_GROUP;
                        newStatement.content = entry.Replace("<time><group>", "");
                    }
                    else if (entry.Contains("<rest><group>"))
                    {
                        newStatement.statementType = ActivityStatementType.REST_GROUP;
                        newStatement.content = entry.Replace("<rest><group>", "");
                    }
                    else if (entry.Contains("<totreps><group>"))
                    {
                        // The totreps statement keeps empty content, so any text before its marker
                        // is dropped.
                        newStatement.statementType = ActivityStatementType.TOTREPS;
                    }
                    else
                    {
                        newStatement.statementType = ActivityStatementType.WITHIN_GROUP;
                        newStatement.content = entry;
                    }

                    newStatement.statementTypeString = newStatement.statementType.ToString();
                    activityStatements.Add(newStatement);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the popup rows from activityStatements, appending one row per statement with
    /// afterLoad false so the list itself is not changed. Destroyed rows remain children until the
    /// frame ends, which is why callers that label right after a rebuild wait first.
    /// </summary>
    public void LoadActivityEditEntries()
    {
        for (int i = 0; i < editActivityScrollContent.childCount; i++)
        {
            Destroy(editActivityScrollContent.GetChild(i).gameObject);
        }

        foreach (ActivityStatement statement in activityStatements)
        {
            AddNewActivityEntryWithData(-1, statement.content, statement.statementType, false);
        }
    }

    /// <summary>
    /// Waits one second so that rows destroyed by a rebuild are gone before UpdateAllGroupLabels
    /// looks up rows by index.
    /// </summary>
    IEnumerator GroupLabels()
    {
        yield return new WaitForSeconds(1);
        UpdateAllGroupLabels();
    }


    #region Edit Activity Entry Interaction
    /// <summary>
    /// Swaps the statement with the one above and moves the row to match, keeping each row's
    /// sibling index equal to its statement's list index. The first row stays put, and the END
    /// row's buttons are disabled, so that row never moves.
    /// </summary>
    public void MoveActivityEntryUp(Transform currentEntry)
    {
        if (currentEntry.GetSiblingIndex() != 0)
        {
            string oldContent = activityStatements[currentEntry.GetSiblingIndex()].content;

            ActivityStatement tempStatement = (activityStatements[currentEntry.GetSiblingIndex()]);
            activityStatements[currentEntry.GetSiblingIndex()] = activityStatements[currentEntry.GetSiblingIndex() - 1];
            activityStatements[currentEntry.GetSiblingIndex() - 1] = tempStatement;

            currentEntry.SetSiblingIndex(currentEntry.GetSiblingIndex() - 1);
            // The log records the moved statement's content and the full text rebuilt after the
            // move.
            currentEditHistory.Add(new LogHistoryItem(LogHistoryType.MOVE_UP_EXERCISE_STATEMENT, oldContent, GetNewActivityTextFromActivityStatements(), activityMatrixLoaded.activities[currentIndexOfActivity].id, DateTime.Now));

            UpdateAllGroupLabels();
        }
    }

    /// <summary>
    /// Refuses to swap with a TOTREPS statement below, so the END row stays last.
    /// </summary>
    public void MoveActivityEntryDown(Transform currentEntry)
    {
        if (currentEntry.GetSiblingIndex() != editActivityScrollContent.childCount - 1)
        {
            if (activityStatements[currentEntry.GetSiblingIndex() + 1].statementType != ActivityStatementType.TOTREPS)
            {
                string oldContent = activityStatements[currentEntry.GetSiblingIndex()].content;

                ActivityStatement tempStatement = (activityStatements[currentEntry.GetSiblingIndex()]);
                activityStatements[currentEntry.GetSiblingIndex()] = activityStatements[currentEntry.GetSiblingIndex() + 1];
                activityStatements[currentEntry.GetSiblingIndex() + 1] = tempStatement;

                currentEntry.SetSiblingIndex(currentEntry.GetSiblingIndex() + 1);
                currentEditHistory.Add(new LogHistoryItem(LogHistoryType.MOVE_DOWN_EXERCISE_STATEMENT, oldContent, GetNewActivityTextFromActivityStatements(), activityMatrixLoaded.activities[currentIndexOfActivity].id, DateTime.Now));

                UpdateAllGroupLabels();
            }
        }
    }

    /// <summary>
    /// Removes the statement and rebuilds every row. Labelling waits for the coroutine because the
    /// old rows are still children in this frame.
    /// </summary>
    public void DeleteActivityEntry(Transform currentEntry)
    {
        string oldContent = activityStatements[currentEntry.GetSiblingIndex()].content;

        activityStatements.RemoveAt(currentEntry.GetSiblingIndex());
        LoadActivityEditEntries();
        currentEditHistory.Add(new LogHistoryItem(LogHistoryType.DELETE_EXERCISE_STATEMENT, oldContent, GetNewActivityTextFromActivityStatements(), activityMatrixLoaded.activities[currentIndexOfActivity].id, DateTime.Now));
        StartCoroutine(GroupLabels());
    }

    /// <summary>
    /// Inserts the row at childCount - 1, just above the last row, and afterLoad true adds the
    /// matching statement at the same place. With rows [A, END], the result is [A, New, END].
    /// </summary>
    public void AddNewActivityEntry()
    {
        AddNewActivityEntryWithData(editActivityScrollContent.childCount - 1, "New Entry - No content Added", ActivityStatementType.WITHIN_GROUP, true);
        UpdateAllGroupLabels();
        currentEditHistory.Add(new LogHistoryItem(LogHistoryType.CREATE_EXERCISE_STATEMENT, "New Entry - No content Added", GetNewActivityTextFromActivityStatements(), activityMatrixLoaded.activities[currentIndexOfActivity].id, DateTime.Now));
    }

    /// <summary>
    /// Instantiates a row prefab from Resources under the scroll content, and atIndex -1 appends
    /// it. The dropdown listener is added after the initial value is set, so filling the row does
    /// not trigger OnEditEntry.
    /// </summary>
    public void AddNewActivityEntryWithData(int atIndex, string content, ActivityStatementType statementType, bool afterLoad)
    {
        Transform editEntry = Instantiate(Resources.Load<Transform>("ActivityMatrix/EditActivityEntry"));
        editEntry.SetParent(editActivityScrollContent);
        if (atIndex != -1)
        {
            editEntry.SetSiblingIndex(atIndex);
        }
        editEntry.localPosition = Vector3.zero;
        editEntry.localScale = Vector3.one;

        editEntry.Find("EntryContentField").GetComponent<TMP_InputField>().text = content;
        editEntry.Find("EntryContentField").GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => 
        { 
            OnEditEntry(editEntry);
            UpdateAllGroupLabels();
        });


        // The dropdown lists the enum names in declaration order, so the selected index equals the
        // enum value. TOTREPS is last and is listed only on its own row, so no other row can be
        // switched to it.
        List<string> entryDropdownOptions = Enum.GetNames(typeof(ActivityStatementType)).ToList<string>();
        if (statementType != ActivityStatementType.TOTREPS)
        {
            entryDropdownOptions.RemoveAt(entryDropdownOptions.Count - 1);
        }

        editEntry.Find("EntryContentDropdown").GetComponent<TMP_Dropdown>().AddOptions(entryDropdownOptions);
        editEntry.Find("EntryContentDropdown").GetComponent<TMP_Dropdown>().value = (int)statementType;
        editEntry.Find("EntryContentDropdown").GetComponent<TMP_Dropdown>().onValueChanged.AddListener((int a) => 
        { 
            OnEditEntry(editEntry);
            UpdateAllGroupLabels();
        });

        // The TOTREPS row is locked against editing, type changes, moving and deleting.
        if (statementType == ActivityStatementType.TOTREPS)
        {
            editEntry.Find("EntryContentField").GetComponent<TMP_InputField>().interactable = false;
            editEntry.Find("EntryContentDropdown").GetComponent<TMP_Dropdown>().interactable = false;
            editEntry.Find("MoveEntryUpButton").GetComponent<Button>().interactable = false;
            editEntry.Find("MoveEntryDownButton").GetComponent<Button>().interactable = false;
            editEntry.Find("DeleteEntryButton").GetComponent<Button>().interactable = false;
        }
        else
        {
            editEntry.Find("MoveEntryUpButton").GetComponent<Button>().onClick.AddListener(
            () =>
            {
                MoveActivityEntryUp(editEntry);
            });

            editEntry.Find("MoveEntryDownButton").GetComponent<Button>().onClick.AddListener(
            () =>
            {
                MoveActivityEntryDown(editEntry);
            });

            editEntry.Find("DeleteEntryButton").GetComponent<Button>().onClick.AddListener(
            () =>
            {
                DeleteActivityEntry(editEntry);
            });
        }

        // Appends a new WITHIN_GROUP statement and swaps it with the previous last one, matching
        // the row placed above the last row. Example: [A, B, END] becomes [A, B, END, New] and
        // then [A, B, New, END]. The list must already hold at least one statement.
        if (afterLoad)
        {
            activityStatements.Add(new ActivityStatement("New Entry - No content Added", ActivityStatementType.WITHIN_GROUP, ActivityStatementType.WITHIN_GROUP.ToString()));
            ActivityStatement tempActivityStatement = activityStatements[activityStatements.Count - 1];
            activityStatements[activityStatements.Count - 1] = activityStatements[activityStatements.Count - 2];
            activityStatements[activityStatements.Count - 2] = tempActivityStatement;
        }

    }

    /// <summary>
    /// Drops every REST_GROUP statement, then rebuilds the text and reparses it so the list matches
    /// what the text produces. It then rebuilds the rows and logs one REMOVE_EXERCISE_RESTS entry
    /// with an empty target. With no rests, nothing changes and nothing is logged.
    /// </summary>
    public void RemoveAllRestsFromExercise()
    {
        List<ActivityStatement> restStatementsToRemove = new List<ActivityStatement>();
        foreach (ActivityStatement statement in activityStatements)
        {
            if (statement.statementType == ActivityStatementType.REST_GROUP)
            {
                restStatementsToRemove.Add(statement);
            }
        }

        if (restStatementsToRemove.Count > 0)
        {
            foreach (ActivityStatement statement in restStatementsToRemove)
            {
                activityStatements.Remove(statement);
            }

            string newText = GetNewActivityTextFromActivityStatements();

            LoadActivityStatementsData(newText);
            LoadActivityEditEntries();

            currentEditHistory.Add(new LogHistoryItem(LogHistoryType.REMOVE_EXERCISE_RESTS, "", GetNewActivityTextFromActivityStatements(), activityMatrixLoaded.activities[currentIndexOfActivity].id, DateTime.Now));

            StartCoroutine(GroupLabels());
        }
    }

    /// <summary>
    /// Labels each row at its statement's index: TOTREPS gets END and every other row gets G plus
    /// the current group number. The number rises after each statement that is neither WITHIN_GROUP
    /// nor TOTREPS, so WITHIN_GROUP rows share the number of the statement that closes their group.
    /// Example: [WITHIN, TIME, REST, TOTREPS] gives G1, G1, G2, END.
    /// </summary>
    public void UpdateAllGroupLabels()
    {
        Debug.Log(JsonMapper.ToJson(activityStatements));
        int groupNo = 1;
        foreach (ActivityStatement statement in activityStatements)
        {
            Debug.Log(editActivityScrollContent.GetChild(activityStatements.IndexOf(statement)).Find("EntryContentField").GetComponent<TMP_InputField>().text);
            {
                if (statement.statementType != ActivityStatementType.TOTREPS)
                {
                    editActivityScrollContent.GetChild(activityStatements.IndexOf(statement)).Find("GroupNumber").GetComponent<TextMeshProUGUI>().text = "G" + groupNo.ToString();
                }
                else
                {
                    editActivityScrollContent.GetChild(activityStatements.IndexOf(statement)).Find("GroupNumber").GetComponent<TextMeshProUGUI>().text = "END";
                }

            }

            if (!(statement.statementType == ActivityStatementType.WITHIN_GROUP || statement.statementType == ActivityStatementType.TOTREPS))
            {
                groupNo++;
            }
        }
    }

    /// <summary>
    /// Reads the row's text and dropdown back into the statement at the row's sibling index, then
    /// logs the previous content together with the rebuilt text. It relies on rows and statements
    /// being in the same order.
    /// </summary>
    public void OnEditEntry(Transform currentEntry)
    {
        string oldContent = activityStatements[currentEntry.GetSiblingIndex()].content;

        activityStatements[currentEntry.GetSiblingIndex()].content = currentEntry.Find("EntryContentField").GetComponent<TMP_InputField>().text;
        activityStatements[currentEntry.GetSiblingIndex()].statementType = (ActivityStatementType)currentEntry.Find("EntryContentDropdown").GetComponent<TMP_Dropdown>().value;
        activityStatements[currentEntry.GetSiblingIndex()].statementTypeString = ((ActivityStatementType)currentEntry.Find("EntryContentDropdown").GetComponent<TMP_Dropdown>().value).ToString();
        currentEditHistory.Add(new LogHistoryItem(LogHistoryType.CHANGE_EXERCISE_STATEMENT, oldContent, GetNewActivityTextFromActivityStatements(), activityMatrixLoaded.activities[currentIndexOfActivity].id, DateTime.Now));
    }
    #endregion

    /// <summary>
    /// Reverses the parsing: it appends each statement's marker and joins the statements with
    /// "\n\n", and TOTREPS writes only its marker. Example: TIME "Hop" followed by TOTREPS gives
    /// "Hop&lt;time&gt;&lt;group&gt;\n\n&lt;totreps&gt;&lt;group&gt;". The result uses display
    /// breaks, which SaveActivityFieldData turns into "*\n".
    /// </summary>
    private string GetNewActivityTextFromActivityStatements()
    {
        string newActivityText = "";

        foreach (ActivityStatement statement in activityStatements)
        {
            switch (statement.statementType)
            {
                case ActivityStatementType.WITHIN_GROUP:
                    newActivityText += statement.content;
                    break;
                case ActivityStatementType.TIME_GROUP:
                    newActivityText += statement.content + "<time><group>";
                    break;
                case ActivityStatementType.REPS_GROUP:
                    newActivityText += statement.content + "<reps><group>";
                    break;
                case ActivityStatementType.REPSEC_TIME_GROUP:
                    newActivityText += statement.content + "<repsec><time><group>";
                    break;
                case ActivityStatementType.REPSEC_REPS_GROUP:
                    newActivityText += statement.content + "<repsec><reps><group>";
                    break;
                case ActivityStatementType.REST_GROUP:
                    newActivityText += statement.content + "<rest><group>";
                    break;
                case ActivityStatementType.TOTREPS:
                    newActivityText += "<totreps><group>";
                    break;
            }

            if (activityStatements.IndexOf(statement) != activityStatements.Count - 1)
            {
                newActivityText += "\n\n";
            }
        }

        return newActivityText;
    }

    /// <summary>
    /// Moves the popup's log entries into activityEditsHistory only if the rebuilt text differs
    /// from the displayed text. The rebuilt text then replaces the displayed text before the
    /// commit, so SaveActivityFieldData stores it. That commit also refills activityStatements from
    /// the stored text. The popup closes even if the commit opened the edit error popup.
    /// </summary>
    public void SaveChangesForActivityEntries()
    {
        //Only save if there were changes
        if (currentEditHistory.Count > 0 && GetNewActivityTextFromActivityStatements() != displayActivityText.text)
        {
            foreach (LogHistoryItem log in currentEditHistory)
            {
                activityEditsHistory.Add(log);
            }
            currentEditHistory.Clear();
        }

        displayActivityText.text = GetNewActivityTextFromActivityStatements();

        SaveVersion();
        SaveMatrixName();

        SaveActivityFieldData();

        // Recalculates from the stored activity. When the commit above succeeded, it has already
        // done this.
        CalculateActivityEstimatedExerciseTimes(activityMatrixLoaded.activities[currentIndexOfActivity]);

        DismissEditActivityPopup();
    }

    #region Preview Activity Text Pane


    /// <summary>
    /// The preview pane is the text's great-grandparent. Its active state decides whether to fill
    /// or empty the text before the state is flipped.
    /// </summary>
    public void TogglePreviewActivityText()
    {
        if (!editActivityPreviewActivityText.transform.parent.parent.parent.gameObject.activeInHierarchy)
        {
            PreviewActivityText();
        }
        else
        {
            editActivityPreviewActivityText.text = "";
        }
        editActivityPreviewActivityText.transform.parent.parent.parent.gameObject.SetActive(!(editActivityPreviewActivityText.transform.parent.parent.parent.gameObject.activeInHierarchy));
    }


    /// <summary>
    /// Builds the same text as GetNewActivityTextFromActivityStatements, except that a blank line
    /// follows every non-TOTREPS statement, including the last one.
    /// </summary>
    public void PreviewActivityText()
    {
        editActivityPreviewActivityText.text = "";
        foreach (ActivityStatement statement in activityStatements)
        {
            switch (statement.statementType)
            {
                case ActivityStatementType.WITHIN_GROUP:
                    editActivityPreviewActivityText.text += statement.content + "\n\n";
                    break;
                case ActivityStatementType.TIME_GROUP:
                    editActivityPreviewActivityText.text += statement.content + "<time><group>\n\n";
                    break;
                case ActivityStatementType.REPS_GROUP:
                    editActivityPreviewActivityText.text += statement.content + "<reps><group>\n\n";
                    break;
                case ActivityStatementType.REPSEC_TIME_GROUP:
                    editActivityPreviewActivityText.text += statement.content + "<repsec><time><group>\n\n";
                    break;
                case ActivityStatementType.REPSEC_REPS_GROUP:
                    editActivityPreviewActivityText.text += statement.content + "<repsec><reps><group>\n\n";
                    break;
                case ActivityStatementType.REST_GROUP:
                    editActivityPreviewActivityText.text += statement.content + "<rest><group>\n\n";
                    break;
                case ActivityStatementType.TOTREPS:
                    editActivityPreviewActivityText.text += "<totreps><group>";
                    break;
            }
        }
    }
    #endregion
    #endregion

    #region All Times Popup
    /// <summary>
    /// Opens only when the popup is not already open, so the report, which is built by appending,
    /// is not doubled. DismissAllTimesPopup empties it.
    /// </summary>
    public void EnableAllTimesPopup()
    {
        if (!allTimesPopup.gameObject.activeInHierarchy)
        {
            ChangeDataInteractability(false);
            allTimesVerticalScrollbar.value = 1.0f;
            AddAllTimesReportText();
            allTimesPopup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Computes every level for each activity and prints low, medium and high from positions 0 to
    /// 2. Only a low-level result can replace the longest, so the longest exercise is chosen by
    /// low-level time, and the earliest activity wins a tie. Each computation refills
    /// activityStatements.
    /// </summary>
    public void AddAllTimesReportText()
    {
        allTimesReportText.text += "ALL EXERCISE ESTIMATE TIMES REPORT\n";
        allTimesReportText.text += "=========================\n";
        allTimesReportText.text += "This looks at all difficulties. The timing does not include teaching phases as this varies too much and can be skipped\n\n";

        int highestTimeSecs = int.MinValue;
        int highestTimeId = 0;

        for (int x = 0; x < activityMatrixLoaded.activities.Count(); x++)
        {
            List<EstimatedExerciseTimeData> levelTimes = new List<EstimatedExerciseTimeData>();

            foreach (Transform difficultyLevel in displayDifficultyDataLevels)
            {
                Difficulty_Level_MELNETRA difficultyData = GetDifficultyLevelViaName(activityMatrixLoaded.activities[x], difficultyLevel.name);
                EstimatedExerciseTimeData data = CalculateEstimatedExerciseTime(activityMatrixLoaded.activities[x], difficultyData);
                levelTimes.Add(data);

                // Starting from int.MinValue lets the first activity's low-level time always set
                // the longest.
                if (data.estimatedTime.TotalSeconds > highestTimeSecs)
                {
                    if (difficultyLevel.name == "LowLevel")
                    {
                        highestTimeSecs = (int)data.estimatedTime.TotalSeconds;
                        highestTimeId = x;
                    }
                }
            }

            allTimesReportText.text += activityMatrixLoaded.activities[x].id + " -> " +
                                        "Low Level Time: " + (levelTimes[0].estimatedTime.Minutes > 0 ? levelTimes[0].estimatedTime.Minutes.ToString() + "m " : "") + levelTimes[0].estimatedTime.Seconds.ToString() + "s, " +
                                        "Medium Level Time: " + (levelTimes[1].estimatedTime.Minutes > 0 ? levelTimes[1].estimatedTime.Minutes.ToString() + "m " : "") + levelTimes[1].estimatedTime.Seconds.ToString() + "s, " +
                                        "High Level Time: " + (levelTimes[2].estimatedTime.Minutes > 0 ? levelTimes[2].estimatedTime.Minutes.ToString() + "m " : "") + levelTimes[2].estimatedTime.Seconds.ToString() + "s";

            allTimesReportText.text += "\n";
        }

        allTimesReportText.text += "=========================\n";

        if (activityMatrixLoaded.activities.Count == 0)
        {
            return;
        }

        // The longest exercise's times are recalculated to show all three of its levels. With no
        // activities, this part is skipped.
        List<EstimatedExerciseTimeData> highestLevelTimes = new List<EstimatedExerciseTimeData>();

        foreach (Transform difficultyLevel in displayDifficultyDataLevels)
        {
            Difficulty_Level_MELNETRA difficultyData = GetDifficultyLevelViaName(activityMatrixLoaded.activities[highestTimeId], difficultyLevel.name);
            EstimatedExerciseTimeData data = CalculateEstimatedExerciseTime(activityMatrixLoaded.activities[highestTimeId], difficultyData);
            highestLevelTimes.Add(data);
        }

        allTimesReportText.text += "LONGEST EXERCISE = " + activityMatrixLoaded.activities[highestTimeId].id + " -> " +
                                        "Low Level Time: " + (highestLevelTimes[0].estimatedTime.Minutes > 0 ? highestLevelTimes[0].estimatedTime.Minutes.ToString() + "m " : "") + highestLevelTimes[0].estimatedTime.Seconds.ToString() + "s, " +
                                        "Medium Level Time: " + (highestLevelTimes[1].estimatedTime.Minutes > 0 ? highestLevelTimes[1].estimatedTime.Minutes.ToString() + "m " : "") + highestLevelTimes[1].estimatedTime.Seconds.ToString() + "s, " +
                                        "High Level Time: " + (highestLevelTimes[2].estimatedTime.Minutes > 0 ? highestLevelTimes[2].estimatedTime.Minutes.ToString() + "m " : "") + highestLevelTimes[2].estimatedTime.Seconds.ToString() + "s";

    }


    public void DismissAllTimesPopup()
    {
        ChangeDataInteractability(true);
        allTimesPopup.gameObject.SetActive(false);
        allTimesReportText.text = "";
        allTimesVerticalScrollbar.value = 1.0f;
    }
    #endregion

    #region Poster Data Buttons
    /// <summary>
    /// Commits first so the list matches the field. It then picks the smallest group_no from 1
    /// upward that is not yet used and adds an entry with side 1 and sequence [1, 2]; existing
    /// groups 1, 2 and 4 give 3.
    /// </summary>
    public void AddPosterData()
    {
        if (currentIndexOfActivity != -1)
        {
            SaveVersion();
            SaveMatrixName();
            SaveActivityFieldData();
            if (!editErrorPopup.gameObject.activeInHierarchy)
            {
                bool found = false;
                int groupNoFinder = 1;

                while (!found)
                {
                    bool taken = false;
                    foreach (PosterDataEntry_MELNETRA data in activityMatrixLoaded.activities[currentIndexOfActivity].posterData)
                    {
                        if (data.group_no == groupNoFinder)
                        {
                            taken = true;
                            break;
                        }
                    }

                    if (!taken)
                    {
                        found = true;
                    }
                    else
                    {
                        groupNoFinder++;
                    }
                }

                var newData = new PosterDataEntry_MELNETRA()
                {
                    group_no = groupNoFinder,
                    side = 1,
                    sequence = new List<int>() { 1, 2 }
                };

                activityMatrixLoaded.activities[currentIndexOfActivity].posterData.Add(newData);
                // Rewrites the field from the list, so the second commit parses a list that holds
                // the new entry.
                displayPosterDataField.text = JsonMapper.ToJson(activityMatrixLoaded.activities[currentIndexOfActivity].posterData);
                SaveVersion();
                SaveMatrixName();
                SaveActivityFieldData();
            }
        }
    }

    /// <summary>
    /// Replaces the list without committing first, so unsaved edits in the poster data field are
    /// discarded. The field is rewritten as [], and then the other fields are committed.
    /// </summary>
    public void ClearPosterData()
    {
        if (currentIndexOfActivity != -1)
        {
            activityMatrixLoaded.activities[currentIndexOfActivity].posterData = new List<PosterDataEntry_MELNETRA>();
            displayPosterDataField.text = JsonMapper.ToJson(activityMatrixLoaded.activities[currentIndexOfActivity].posterData);
            SaveVersion();
            SaveMatrixName();
            SaveActivityFieldData();
        }
    }
    #endregion

    #region Text Alert Popup
    /// <summary>
    /// Removes old listeners before adding the new action, so a click runs only the current action.
    /// </summary>
    public void OpenTextAlertPopup(string heading, string body, string buttonText, Action buttonAction)
    {
        ChangeDataInteractability(false);
        textAlertPopup.Find("Heading").GetComponent<TextMeshProUGUI>().text = heading;
        textAlertPopup.Find("Body").GetComponent<TextMeshProUGUI>().text = body;
        textAlertPopup.Find("Button").Find("Text").GetComponent<TextMeshProUGUI>().text = buttonText;
        textAlertPopup.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();
        textAlertPopup.Find("Button").GetComponent<Button>().onClick.AddListener(() => { buttonAction.Invoke(); });
        textAlertPopup.gameObject.SetActive(true);
    }

    /// <summary>
    /// Re-enables the editor and empties the popup's texts and button action so that the next
    /// OpenTextAlertPopup starts clean.
    /// </summary>
    public void DismissTextAlertPopup()
    {
        ChangeDataInteractability(true);
        textAlertPopup.gameObject.SetActive(false);
        textAlertPopup.Find("Heading").GetComponent<TextMeshProUGUI>().text = "";
        textAlertPopup.Find("Body").GetComponent<TextMeshProUGUI>().text = "";
        textAlertPopup.Find("Button").Find("Text").GetComponent<TextMeshProUGUI>().text = "";
        textAlertPopup.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();
    }
    #endregion
    #region External Access

    /*For exercise searching*/
    public List<Activity_MELNETRA> GetActivities()
    {
        // Returns the matrix's own list, so changes made through it change the loaded matrix.
        return activityMatrixLoaded.activities;
    }

    #endregion
}
