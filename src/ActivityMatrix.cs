/*
 * Provides a Unity IMGUI editor for activity matrices, which are stored as JSON files ending in
 * .sam.txt in the Activity Matrix Files folder under Application.dataPath. Start parses every such
 * file with LitJson into activityMatrixArray so the load screen can draw one button per file.
 * Clicking a button re-reads that file into activityMatrix, fills in missing lists and fields, and
 * sorts its activities by the first letter of their id into Dynamic, Focus and Stability lists
 * that share the same Activity objects. OnGUI is a two-level state machine on internalState and
 * editorInternalState: the editing screens change activityMatrix in place, and a search screen
 * collects matches into searchEntries. The Save buttons on the editing screens only raise
 * matrixVerification; at the end of that OnGUI pass RunSaveFunction runs VerifyMatrix, draws a
 * modal report and, on confirm, writes the matrix as JSON to a file named from its name and
 * version.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.IO;
using UnityEngine.SceneManagement;
using Dranolia;
using System;


/// <summary>
/// A single MonoBehaviour holds the loaded matrix, the category lists, the selected activity, the
/// search flags and every scroll position as fields, so they persist across OnGUI passes and screen
/// changes. The nested serializable classes define the JSON shape that LitJson reads from and
/// writes to the matrix files.
/// </summary>
public class ActivityMatrix : MonoBehaviour {
    /// <summary>
    /// The GUI Style for the program.
    /// </summary>
    public GUISkin skin;
    /// <summary>
    /// The activity matrix set up
    /// </summary>
    public Activitymatrix activityMatrix;
    /// <summary>
    /// used for editor file loading
    /// </summary>
    public FileInfo[] info = new FileInfo[0];

    /// <summary>
    /// Used to store the current screen size and update the GUI when the screen size changes
    /// </summary>
    private Rect screenSize;
    /// <summary>
    /// Used to store the current activity being worked on.
    /// </summary>
    private Activity selectedActivity;
    /// <summary>
    /// The text style for the GUI.
    /// </summary>
    private GUIStyle textStyle_Head;

    /// <summary>
    /// The text style for the GUI.
    /// </summary>
    private GUIStyle textStyle;

    /// <summary>
    /// check that shows the result from the search is on the screen.
    /// </summary>
    private bool resultFromSearch = false;

    /// <summary>
    /// Part of the JSON Validator script. Used to display message on screen showing what has been saved.
    /// </summary>
    private bool saveButtonPressed = false;
    /// <summary>
    /// Part of the JSON Validator script. Used to display message on screen showing what has been saved.
    /// </summary>
    private float saveButtonTagTimer = 1.5f;

    //Button rects.
    private Rect leftButtonRect, middleButtonRect, rightButtonRect;
    //search checkboxes
    private bool searchByID = false, searchByText = false, searchByMovement = false, searchByAim = false;
    /// <summary>
    /// Each searchBy flag is bound to one toggle on the search screen and turns on one test run by
    /// the Search button. Level, and the three grading flags further down, compare the search text
    /// with the whole number written as a string, so "2" finds level 2 but not level 12.
    /// </summary>
    private bool searchByLevel = false;
    /// <summary>
    /// When checked, each limb flag adds every activity whose matching Limbs field is true,
    /// whatever the search text is.
    /// </summary>
    private bool searchByLimbsArms = false, searchByLimbsLegs = false, searchByLimbsTrunk = false, searchByLimbsHead = false, searchByLimbsEyesClosed = false, searchByLimbsSitting = false;
    /// <summary>
    /// The object flags read the chair, table, pen and holdingPen fields of Activity.limbs, the
    /// same fields the activity editor writes, not the fields of sceneObjects.
    /// </summary>
    private bool searchByObjectsChair = false, searchByObjectsTable = false, searchByObjectsPen = false, searchByObjectsHoldingPen = false;
    /// <summary>
    /// The Low and High flags test the lowered search text for exact equality with the stored Level
    /// string, which is not lowered, so "10" finds a stored "10" but not "010" or "10 ".
    /// </summary>
    private bool searchByLowReps = false, searchByLowTime = false, searchByLowRestTime = false, searchByLowTotalReps = false;
    private bool searchByHighReps = false, searchByHighTime = false, searchByHighRestTime = false, searchByHighTotalReps = false;
    /// <summary>
    /// The stimulus type flags use case-insensitive substring matching, so "bal" finds an activity
    /// whose chosen stimulus is "Balance".
    /// </summary>
    private bool searchByStimStability = false, searchByStimFocus = false, searchByStimDynamic = false;
    /// <summary>
    /// The grading flags need the search text to equal the grading number written as a string, for
    /// example "3" for grading 3.
    /// </summary>
    private bool searchByGradingStability = false, searchByGradingFocus = false, searchByGradingDynamic = false;
    /// <summary>
    /// The focus direction flag uses case-insensitive substring matching against the direction
    /// string chosen on the stimuli page.
    /// </summary>
    private bool searchByDirectionFocus = false;

    /// <summary>
    /// Used to determine the current side of the screen the user is on
    /// (used for editor purposes only. Player never sees any of the Category or rest of the editor UI.
    /// </summary>
    public enum Category
    {
        /// <summary>
        /// currentActivityCategory uses this enum to name the list that the activity screens show.
        /// currentStimulationCategory uses it to pick which of the three stimulus type and grading
        /// lists the category screen edits.
        /// </summary>
        Dynamic = 0,
        Focus = 1,
        Stability = 2
    };
    /// <summary>
    /// The Current activity category.
    /// </summary>
    public Category currentActivityCategory = Category.Dynamic;
    /// <summary>
    /// The Current stimulation category. 
    /// </summary>
    public Category currentStimulationCategory = Category.Dynamic;


    /// <summary>
    /// Enum used to change the current state of the program (used for editor purposes only. Player never sees any of the Category or rest of the editor UI.
    /// </summary>
    public enum InternalState
    {
        /// <summary>
        /// The load case draws the file picker and editing draws the editor screens. The save case
        /// draws nothing of its own, so in that state only the quit button and any validator popup
        /// drawn after the switch appear.
        /// </summary>
        load = 0,                   //Load activity matrix from file
        editing = 1,                //Editing activity matrix
        save = 2                    //Saving the file
    }

    /// <summary>
    /// Enum used to control the EditorInternalStates within the version visable to the players (No Editing possible) 
    /// </summary>
    public enum EditorInternalState
    {
        /// <summary>
        /// Sub-screens used while internalState is editing. selectActivityType leads to
        /// selectActivity, to search or to selectStimulationCategory. selectActivity opens
        /// editActivity, which leads to editActivityStimuli and editActivityOther.
        /// selectStimulationCategory leads to editStimulationCategory and editOther. search leads
        /// to searchComplete, which can also open editActivity.
        /// </summary>
        selectActivityType = 0,
        selectActivity = 1,
        editActivity = 2,
        editActivityStimuli = 3,
        editActivityOther = 4,
        selectStimulationCategory = 5,
        editStimulationCategory = 6,
        editOther = 7,
        search = 8,
        searchComplete = 9
    };

    /// <summary>
    /// The current internal state that is being edited
    /// </summary>
    public InternalState internalState;
    /// <summary>
    /// The current editor state the program is in.
    /// </summary>
    public EditorInternalState editorInternalState;

    //Include the Entire list of activity matrix for the moment (Includes stimulation types and all activities)
    [System.Serializable]
    public class Activitymatrix
    {
        /// <summary>
        /// versionNumber and matrixName are free text edited at the top of the menu screens.
        /// SaveData builds the output file name from both, so changing either one before saving
        /// writes a new file rather than replacing the file that was loaded.
        /// </summary>
        public string versionNumber;
        /// <summary>
        /// Holds every activity of the matrix. The category lists built on load point at these same
        /// objects, so edits made through any category list, search result or selectedActivity land
        /// here and are the ones that get serialized.
        /// </summary>
        public List<Activity> activities;
        /// <summary>
        /// These are the pick lists offered on an activity's stimuli page. An activity stores the
        /// chosen string itself, so renaming an entry here leaves activities that already chose the
        /// old name unchanged.
        /// </summary>
        public List<string> stimuliTypesListDynamic;
        public List<string> stimuliTypesListFocus;
        public List<string> stimuliTypesListStability;

        /// <summary>
        /// Grading values are edited as integers on the category screen, and text that does not
        /// parse becomes 0.
        /// </summary>
        public List<int> stimuliGradingListDynamic;
        public List<int> stimuliGradingListFocus;
        public List<int> stimuliGradingListStability;

        /// <summary>
        /// These level numbers are edited on the matrix's Other screen and offered as buttons on
        /// each activity's Other page.
        /// </summary>
        public List<int> levelList;

        /// <summary>
        /// Direction choices are edited only on the Focus category screen and picked on an
        /// activity's stimuli page.
        /// </summary>
        public List<string> stimuliDirectionList;

        /// <summary>
        /// The load path replaces a null list with an empty one, so later code can rely on it being
        /// non-null.
        /// </summary>
        public List<string> animComponentsList;

        /// <summary>
        /// This field is set only at runtime. The load code stores here the FileInfo the matrix was
        /// read from. RunSaveFunction nulls it before JSON serialization and restores it
        /// afterwards, and the delete path takes the file path from it.
        /// </summary>
        public FileInfo filePath;
        /// <summary>
        /// When the JSON has no name, both the Start and load paths fall back to the file name, for
        /// example "Core_V1.sam.txt".
        /// </summary>
        public string matrixName;


    }

    //Would show the what part of the tunnel these activity belong too (used for final game tunnel)
    public class ActivityParts
    {
        /// <summary>
        /// A span from startTime to endTime with instruction numbers attached; an Activity can
        /// carry an array of these in activityParts.
        /// </summary>
        public float startTime;
        public float endTime;
        public int[] instructions;
    }

    /// <summary>
    /// Used to contain all of the information that a single activity has, and are broken down into sections (see below), as this is the same script used for the matrix editor) 
    /// Used for the purposes of having a central location for all tunnel info, such as the activity text, repetition counts, time counts, and scoring criteria
    /// </summary>
    [System.Serializable]
    public class Activity
    {
        /// <summary>
        /// On load, the first character of id decides the category list: exactly 'D', 'F' or 'S',
        /// case-sensitive. An id starting with anything else, or an empty id, goes into no category
        /// list and can be reached only through search. Editing the id does not move the activity
        /// until the matrix is loaded again.
        /// </summary>
        public string id;
        /// <summary>
        /// The three difficulty tiers of time and repetition data. The editor shows them as rows
        /// from High at the top to Low at the bottom, and VerifyMatrix checks each tier separately.
        /// </summary>
        public Level lowLevel;
        public Level medLevel;
        public Level highLevel;
        /// <summary>
        /// The editor and search keep the chair, table, pen and holding-pen flags in limbs,
        /// alongside the body-part flags.
        /// </summary>
        public Limbs limbs;
        public SceneObjects sceneObjects;
        /// <summary>
        /// Starts as an empty string so the aim search can lower it even for activities built in
        /// code.
        /// </summary>
        public string aimText = string.Empty;
        public string movementTag;
        /// <summary>
        /// Holds markup tags such as &lt;group&gt;, &lt;totreps&gt;, &lt;rest&gt;, &lt;time&gt;,
        /// &lt;reps&gt; and &lt;repsec&gt;. VerifyMatrix requires the first two, and ties each of
        /// the others to the matching Level fields.
        /// </summary>
        public string activityText;
        public ActivityParts[] activityParts;

        /// <summary>
        /// A running total changed only through AddScore.
        /// </summary>
        public float totalScore;

		/// <summary>
		/// Each stimulus field holds one string copied from the matrix list of the same category,
		/// chosen on the stimuli page. An empty string means nothing has been picked yet.
		/// </summary>
		public string stimulusDynamic;
		public string stimulusFocus;
		public string stimulusStability;
		/// <summary>
		/// Each grading holds a value copied from the matrix grading list of the same category. The
		/// default of 0 is also what unparsable grading text becomes.
		/// </summary>
		public int gradingDynamic;
		public int gradingFocus;
		public int gradingStability;
		/// <summary>
		/// Copied from stimuliDirectionList on the stimuli page; load replaces a missing value with
		/// an empty string.
		/// </summary>
		public string directionFocus;
		/// <summary>
		/// Copied from levelList on the activity's Other page, and matched exactly by the Level
		/// search option.
		/// </summary>
		public int level;
		public string animComp;
		/// <summary>
		/// VerifyMatrix reports an activity with this text null or empty as "Brain Skill Text
		/// Missing".
		/// </summary>
		public string brainSkillsTargeted;
        public bool showPopUpEnabled;

        /// <summary>
        /// Adds the value to the total with no clamping: calls of 2.5 and then 1.5 leave 4, and a
        /// negative value lowers the total.
        /// </summary>
        public void AddScore(float score)
        {
            totalScore += score;
        }

        /// <summary>
        /// Returns the total built up by AddScore.
        /// </summary>
        public float GetScore()
        {
            return totalScore;
        }
    }

    /// <summary>
    /// Data class containing all the common activity time and repetition count information
    /// certain activities will be either Repetition or timed based activities
    /// </summary>
    [System.Serializable]
    public class Level
    {
        /// <summary>
        /// Every value here is text exactly as typed into the editor. Nothing in this code parses
        /// it as a number, and VerifyMatrix only tests whether each value is empty.
        /// </summary>
        public string repetitions;

        /// <summary>
        /// Seconds per repetition. VerifyMatrix requires it on all three tiers when the text has
        /// &lt;repsec&gt;, and reports it when the tag is absent but a tier has a value.
        /// </summary>
        public string repSeconds;

        /// <summary>
        /// Each tier needs either this or repetitions filled, and all three need it once the text
        /// contains &lt;time&gt;.
        /// </summary>
        public string timeInSeconds;

        /// <summary>
        /// Paired with the &lt;rest&gt; tag in the same way as repSeconds is paired with
        /// &lt;repsec&gt;.
        /// </summary>
        public string restTimeInSeconds;

        /// <summary>
        /// VerifyMatrix requires this on every tier, whatever markup the activity text contains.
        /// </summary>
        public string totalRepetitions;
    }

    /// <summary>
    /// Limbs holds the body parts an activity uses and the objects in the scene. The activity
    /// editor binds each flag to a toggle, and the search screen reads them.
    /// </summary>
    [System.Serializable]
    public class Limbs
    {
        public bool arms;
        public bool legs;
        public bool trunk;
        public bool head;
        public bool eyesClosed;
        public bool sitting;
        public bool table;
        public bool chair;
        /// <summary>
        /// The index of the selected chairPositions entry, set by the four-cell SelectionGrid, so 0
        /// means Front and 3 means Right.
        /// </summary>
        public int chairPos;
        public bool pen;
        public bool holdingPen;
        /// <summary>
        /// The labels of the chair position grid. Its four entries and the grid's four columns are
        /// what keep chairPos in the range 0 to 3.
        /// </summary>
        public string[] chairPositions = new string[4] { "Front", "Back", "Left", "Right" };
    }

    /// <summary>
    /// SceneObjects has the same object flags that Limbs carries. The editing and search screens
    /// here read the flags on Limbs.
    /// </summary>
    [System.Serializable]
    public class SceneObjects
    {
        public bool table;
        public bool chair;
        public bool pen;
        public bool holdingPen;
    }

    //Used to store the matrix within the editor.
    /// <summary>
    /// The list of dynamic activities.
    /// </summary>
    private List<Activity> dynamicActivities = new List<Activity>();
    /// <summary>
    /// The list of focus activities.
    /// </summary>
    private List<Activity> focusActivities = new List<Activity>();
    /// <summary>
    /// The list of stability activities.
    /// </summary>
    private List<Activity> stabilityActivities = new List<Activity>();
    /// <summary>
    /// The list of activities currently being edited.
    /// </summary>
    private List<Activity> activeListOfActivities = new List<Activity>();

    //Scroll bars for the GUI
    private Vector2 scrollPositionActivityList = Vector2.zero;
    /// <summary>
    /// Each scroll view keeps its own position, so a list is still scrolled to the same place when
    /// the user returns to it. scrollPositionActivity is shared by the activity list and the search
    /// results, and several Back buttons reset it to zero.
    /// </summary>
    private Vector2 scrollPositionActivity = Vector2.zero;
    /// <summary>
    /// All three category screens use this one position, so scrolling the Dynamic types also
    /// scrolls the Focus and Stability types.
    /// </summary>
    private Vector2 scrollPositionStimuliTypes = Vector2.zero;
    private Vector2 scrollPositionLevelCategories = Vector2.zero;
    private Vector2 scrollPositionStimuliDynamicActivity = Vector2.zero;
    private Vector2 scrollPositionStimuliFocusActivity = Vector2.zero;
    private Vector2 scrollPositionStimuliStabilityActivity = Vector2.zero;
    private Vector2 scrollPositionLevelActivity = Vector2.zero;
    private Vector2 scrollPositionGradingDynamicActivity = Vector2.zero;
    private Vector2 scrollPositionGradingFocusActivity = Vector2.zero;
    private Vector2 scrollPositionGradingStabilityActivity = Vector2.zero;
    /// <summary>
    /// Shared by the direction editor on the Focus category screen and the direction picker on an
    /// activity's stimuli page.
    /// </summary>
    private Vector2 scrollPositionStimuliDirection = Vector2.zero;
    /// <summary>
    /// Shared by the grading editors of all three categories.
    /// </summary>
    private Vector2 scrollPositionStimuliGradingCategories = Vector2.zero;

    /// <summary>
    /// The current scrollsize of the whole window.
    /// </summary>
    private float scrollSize = 0;
    /// <summary>
    /// Holds the true or false information if a button is added or not. 
    /// </summary>
    private bool bButtonAdded = false;
    /// <summary>
    /// Used to temporarily store the data before adding to the activity matrix.
    /// </summary>
    private Activitymatrix tempActivityMatrix;
    /// <summary>
    /// The matrix of activity matrix's read from file.
    /// </summary>
    private List<Activitymatrix> activityMatrixArray;

    //Used to confirm deletion
    private bool deleteConformation1 = false;
    /// <summary>
    /// The delete flow needs both toggles: "Delete" shows "Sure?", and only when that is on as well
    /// is the file removed. Both flags are cleared whenever a matrix is opened from the load
    /// screen.
    /// </summary>
    private bool deleteConformation2 = false;

    /// <summary>
    /// Check the matrix for any errors.
    /// </summary>
    private bool matrixVerification = false;
    /// <summary>
    /// A timer for use when deleting files.
    /// </summary>
    private float timerToFalse = 10f;

    //Used for user searches
    /// <summary>
    /// Holder for the search string.
    /// </summary>
    private string searchString = string.Empty;
    /// <summary>
    /// holder for the default search string.
    /// </summary>
    private string searchStringDefault = "Search...";
    /// <summary>
    /// A holder for the search entries.
    /// </summary>
    private List<Activity> searchEntries = new List<Activity>();

    /// <summary>
    /// The text used for the save button.
    /// </summary>
    private string saveButtonText = "Save";

    /// <summary>
    /// The scrollposition for the JSON Validator.
    /// </summary>
    private Vector2 validatorScrollPos = new Vector2(0, 0);
    /// <summary>
    /// Used to freeze the GUI during the JSON validator screen.
    /// </summary>
    private bool guiEnabled = true;
    /// <summary>
    /// variable to hold the file being saved.
    /// </summary>
    private string fileSavedTo = string.Empty;
    /// <summary>
    /// My offset for the screens vertical scroll.
    /// </summary>
    private float myOffset;
    /// <summary>
    /// Set once any report entry is drawn and cleared only when the popup closes. While it is false
    /// the popup shows "No Errors to Report" instead of a list.
    /// </summary>
    private bool anyErrorsCollected = false;

    /// <summary>
    /// Runs once before the first OnGUI pass. On non-mobile builds it sends the state machine to
    /// the load screen and fills activityMatrixArray from disk; the load screen later pairs each
    /// entry with info through NameConverter.
    /// </summary>
    void Start()
    {
        //Check the platform type (if editor or not)
        activityMatrixArray = new List<Activitymatrix>(); //if not editor mode we need to have this to store the activity matrix.
        // Only non-mobile builds list and load matrix files. On mobile, info stays empty.
        if (!BuildID.IsMobileBuild()) //Device is target platform, kick off setup functions
        {
            //Start in loading state
            internalState = InternalState.load;
            // Every path into the load state leaves editorInternalState at selectActivityType, so
            // an opened matrix always starts on the main menu.
            editorInternalState = EditorInternalState.selectActivityType;

            //Setup the the lists
            dynamicActivities = new List<Activity>();
            focusActivities = new List<Activity>();
            stabilityActivities = new List<Activity>();
            searchEntries = new List<Activity>();

            // The folder is created if it is missing, so GetFiles below works even on a first run.
            DirectoryInfo dir = new DirectoryInfo(Application.dataPath + "/Activity Matrix Files");

            if (!dir.Exists)
            {
                Directory.CreateDirectory(Application.dataPath + "/Activity Matrix Files");
                dir = new DirectoryInfo(Application.dataPath + "/Activity Matrix Files");
            }

            // Only names ending in .sam.txt are listed, which is the suffix SaveData writes, so
            // saved matrices show up here.
            info = dir.GetFiles("*.sam.txt");

            saveButtonTagTimer = 1.5f;
            //Load each file and add them to the matrix editor
            for (int i = 0; i < info.Length; i++)
            {
                //Load a matrix array.
                tempActivityMatrix = JsonMapper.ToObject<Activitymatrix>(File.ReadAllText(Application.dataPath + "/Activity Matrix Files/" + info[i].Name));
                // filePath does not come from the JSON. It links each parsed matrix to the
                // FileInfo object in info, which NameConverter later matches by reference.
                tempActivityMatrix.filePath = info[i];
                // The list is empty at this point, so inserting at index i appends, and
                // activityMatrixArray ends up in the same order as info.
                activityMatrixArray.Insert(i, tempActivityMatrix);
                // The fallback is applied after the insert, but the list holds a reference to the
                // same object, so the stored entry gets the name too.
                if (tempActivityMatrix.matrixName == null)
                {
                    tempActivityMatrix.matrixName = info[i].Name;
                }
            }
        }
        // The load screen sets scrollSize again on its first pass, and bButtonAdded starts false
        // so the first button is not preceded by a layout step.
        scrollSize = 0;
        bButtonAdded = false;
    }

    /// <summary>
    /// Update keeps the timing and layout state that OnGUI reads.
    /// </summary>
    void Update()
    {
        //Timer for the save button display message.
        if (saveButtonPressed)
        {
            // After SaveData sets saveButtonPressed, 1.5 seconds of frame time pass before the
            // button label goes back to "Save" and the timer is rearmed for the next save.
            if (saveButtonTagTimer > 0)
            {
                saveButtonTagTimer -= Time.deltaTime;
            }

            if (saveButtonTagTimer <= 0)
            {
                saveButtonText = "Save";
                saveButtonPressed = false;
                saveButtonTagTimer = 1.5f;
            }
        }

        // Recomputed every frame from the current screen size: three buttons along the top edge,
        // each 10% of the width and 5.5% of the height, with left at 60%, middle at 71.25% and
        // right at 82.5% of the width. On a 1920-pixel-wide screen the middle button starts at
        // 1368 pixels.
        rightButtonRect = new Rect(Screen.width * 0.825f, Screen.height * 0.025f, Screen.width * 0.1f, Screen.height * 0.055f);
        leftButtonRect = new Rect(Screen.width * 0.6f, Screen.height * 0.025f, Screen.width * 0.1f, Screen.height * 0.055f);
        middleButtonRect = new Rect(Screen.width * 0.7125f, Screen.height * 0.025f, Screen.width * 0.1f, Screen.height * 0.055f);
    }

    private void SetActivityCategory(Category category)
    {
        currentActivityCategory = category;
    }

    private Category GetActivityCategory()
    {
        return currentActivityCategory;
    }

    /// <summary>
    /// Lists the folder again and re-parses every file, so files saved or deleted since Start show
    /// up correctly on the load screen. The new entries are inserted at the front of
    /// activityMatrixArray in file order, ahead of older ones. NameConverter stops at its first
    /// reference match, so it finds these new entries, which hold the same FileInfo objects as the
    /// fresh info array.
    /// </summary>
    private void RefreshMatrixNames()
    {
        DirectoryInfo dir = new DirectoryInfo(Application.dataPath + "/Activity Matrix Files");

        info = dir.GetFiles("*.sam.txt");

        for (int i = 0; i < info.Length; i++)
        {
            tempActivityMatrix = JsonMapper.ToObject<Activitymatrix>(File.ReadAllText(Application.dataPath + "/Activity Matrix Files/" + info[i].Name));
            tempActivityMatrix.filePath = info[i];
            activityMatrixArray.Insert(i, tempActivityMatrix);
            if (tempActivityMatrix.matrixName == null)
            {
                tempActivityMatrix.matrixName = info[i].Name;
            }
        }
    }

    /// <summary>
    /// Converter used to confirm which file was loaded. 
    /// </summary>
    /// <param name="filePath">The file path of the selected matrix.</param>
    void NameConverter(FileInfo filePath)
    {
        // FileInfo does not overload ==, so this is a reference comparison, and only entries
        // created from the current info array can match. A match becomes tempActivityMatrix for
        // the button label, and bButtonAdded tells the layout code to step on. With no match
        // tempActivityMatrix keeps its previous value and bButtonAdded stays false.
        foreach (Activitymatrix matrix in activityMatrixArray)
        {
            if (matrix.filePath == filePath)
            {
                tempActivityMatrix = matrix;
                bButtonAdded = true;
                break;
            }
        }
    }

    /// <summary>
    /// Unity calls OnGUI several times per frame, once for each GUI event such as layout, repaint
    /// and input. Every branch here therefore both draws and handles clicks, and a state change
    /// made by a click is drawn from the next pass on. GUI.enabled follows guiEnabled, which
    /// RunSaveFunction clears while the validator popup is open, so the screen underneath is greyed
    /// out.
    /// </summary>
    void OnGUI()
    {
        GUI.skin = skin;

        GUI.enabled = guiEnabled;

        // The two styles are fetched on the first pass and again whenever the width changes. A
        // change of height alone does not refresh screenSize, which RunSaveFunction uses to size
        // its popup.
        if (screenSize.width == 0 || Screen.width != screenSize.width)
        {
            screenSize = new Rect(0, 0, Screen.width, Screen.height);
            textStyle_Head = GUI.skin.GetStyle("Spotlight_Label");
            textStyle = GUI.skin.GetStyle("PopOutGizmo_Link");
        }

        switch (internalState)
        {
            // The file picker: one button per file in info, laid out in rows of three inside a
            // vertical scroll view.
            case (InternalState.load):

                GUI.Box(new Rect(0, 0, Screen.width, Screen.height * 0.15f), "Activity Matrix Editor", "InsightHeader");
                // Leaves the editor for the scene named Toolbox, without saving.
                if (GUI.Button(middleButtonRect, "Toolbox", "RedButton"))
                {
                    SceneManager.LoadScene("Toolbox");
                }
                // The content height is scrollSize, which the previous pass set to the y offset of
                // the last row.
                scrollPositionActivityList = GUI.BeginScrollView(new Rect(0, Screen.height * 0.15f, Screen.width * 1f, Screen.height - (Screen.height * 0.15f)),
                    scrollPositionActivityList,
                    new Rect(0, 0f, Screen.width * 0.9f, scrollSize));
                
                    float yOffset = Screen.height * 0.05f;
                    float xOffset = 0f;

                    // Each pass, NameConverter looks up the parsed matrix for this file so that
                    // its name and version can label the button.
                    for (int i = 0; i < info.Length; i++)
                    {
                        NameConverter(info[i]);
                    
                        //Show the activity matrix in the editor.
                        if (GUI.Button(new Rect(xOffset, yOffset, Screen.width * 0.3f, Screen.height * 0.1f), tempActivityMatrix.matrixName + "  Ver: "  + tempActivityMatrix.versionNumber, "RedButtonWrap"))
                        {
                        // On click, the chosen file is parsed again into a new activityMatrix
                        // rather than reusing the entry in activityMatrixArray. Opening a matrix
                        // therefore starts from what is on disk, and unsaved edits to the
                        // previously opened matrix are dropped.
                        activityMatrix = new Activitymatrix();
                        if (!BuildID.IsMobileBuild()) //Check for the if the platform is an editor or PC
                        {
                        Debug.Log(Application.dataPath + "/Activity Matrix Files/" + info[i].Name);
                        activityMatrix = JsonMapper.ToObject<Activitymatrix>(File.ReadAllText(Application.dataPath + "/Activity Matrix Files/" + info[i].Name));
                        // The lists are cleared before refilling so activities from a previously
                        // opened matrix do not remain in them.
                        dynamicActivities.Clear();
                        focusActivities.Clear();
                        stabilityActivities.Clear();
                        // Only the first character of each id is tested: "D12" goes to
                        // dynamicActivities, while "d12" or "X1" goes to no list. The three tests
                        // are separate, but one character can match only one of them.
                        for (int j = 0; j < activityMatrix.activities.Count; ++j)
                        {
                            if (!string.IsNullOrEmpty(activityMatrix.activities[j].id))
                            {
                                if (activityMatrix.activities[j].id[0] == 'D')
                                {
                                    dynamicActivities.Add(activityMatrix.activities[j]);
                                }

                                if (activityMatrix.activities[j].id[0] == 'F')
                                {
                                    focusActivities.Add(activityMatrix.activities[j]);
                                }

                                if (activityMatrix.activities[j].id[0] == 'S')
                                {
                                    stabilityActivities.Add(activityMatrix.activities[j]);
                                }
                            }
                        }

                        // A file may lack any of these lists. Replacing null with an empty list
                        // keeps the category and stimuli screens, which read Count and call Add,
                        // working.
                        if (activityMatrix.stimuliTypesListDynamic == null)
                        {
                            activityMatrix.stimuliTypesListDynamic = new List<string>();
                        }
                        if (activityMatrix.stimuliTypesListFocus == null)
                        {
                            activityMatrix.stimuliTypesListFocus = new List<string>();
                        }
                        if (activityMatrix.stimuliTypesListStability == null)
                        {
                            activityMatrix.stimuliTypesListStability = new List<string>();
                        }

                        if (activityMatrix.stimuliGradingListDynamic == null)
                        {
                            activityMatrix.stimuliGradingListDynamic = new List<int>();
                        }
                        if (activityMatrix.stimuliGradingListFocus == null)
                        {
                            activityMatrix.stimuliGradingListFocus = new List<int>();
                        }
                        if (activityMatrix.stimuliGradingListStability == null)
                        {
                            activityMatrix.stimuliGradingListStability = new List<int>();
                        }

                        if (activityMatrix.stimuliDirectionList == null)
                        {
                            activityMatrix.stimuliDirectionList = new List<string>();
                        }

                        if (activityMatrix.levelList == null)
                        {
                            activityMatrix.levelList = new List<int>();
                        }

                        if (activityMatrix.animComponentsList == null)
                        {
                            activityMatrix.animComponentsList = new List<string>();
                        }

                        // The same fallbacks as in Start, applied to this fresh copy, which has no
                        // filePath of its own until it is set here.
                        if (activityMatrix.matrixName == null)
                        {
                            activityMatrix.matrixName = info[i].Name;
                        }
                        if (activityMatrix.filePath == null)
                        {
                            activityMatrix.filePath = info[i];
                        }
                        //Sanitise the Matrix Data too.
                        for (int j = 0; j < activityMatrix.activities.Count; ++j)
                        {
                            // Every string that the editing screens, search and VerifyMatrix read
                            // is replaced with an empty string when missing, so those later steps
                            // get strings rather than null.
                            if (activityMatrix.activities[j].directionFocus == null)
                            {
                                activityMatrix.activities[j].directionFocus = string.Empty;
                            }
                            if (activityMatrix.activities[j].stimulusDynamic == null)
                            {
                                activityMatrix.activities[j].stimulusDynamic = string.Empty;
                            }
                            if (activityMatrix.activities[j].stimulusFocus == null)
                            {
                                activityMatrix.activities[j].stimulusFocus = string.Empty;
                            }
                            if (activityMatrix.activities[j].stimulusStability == null)
                            {
                                activityMatrix.activities[j].stimulusStability = string.Empty;
                            }

                            if (activityMatrix.activities[j].brainSkillsTargeted == null)
                            {
                                activityMatrix.activities[j].brainSkillsTargeted = string.Empty;
                            }

                            // The Level objects are created before their fields are checked,
                            // because the field assignments below need a Level to write to.
                            if (activityMatrix.activities[j].lowLevel == null)
                            {
                                activityMatrix.activities[j].lowLevel = new Level();
                            }
                            if (activityMatrix.activities[j].medLevel == null)
                            {
                                activityMatrix.activities[j].medLevel = new Level();
                            }
                            if (activityMatrix.activities[j].highLevel == null)
                            {
                                activityMatrix.activities[j].highLevel = new Level();
                            }

                            // Fields left null by a file are set to empty strings so the text
                            // fields and the emptiness checks in VerifyMatrix see a value.
                            if (activityMatrix.activities[j].lowLevel.repetitions == null)
                            {
                                activityMatrix.activities[j].lowLevel.repetitions = string.Empty;
                            }
                            if (activityMatrix.activities[j].medLevel.repetitions == null)
                            {
                                activityMatrix.activities[j].medLevel.repetitions = string.Empty;
                            }
                            if (activityMatrix.activities[j].highLevel.repetitions == null)
                            {
                                activityMatrix.activities[j].highLevel.repetitions = string.Empty;
                            }
                            if (activityMatrix.activities[j].lowLevel.repSeconds == null)
                            {
                                activityMatrix.activities[j].lowLevel.repSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].medLevel.repSeconds == null)
                            {
                                activityMatrix.activities[j].medLevel.repSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].highLevel.repSeconds == null)
                            {
                                activityMatrix.activities[j].highLevel.repSeconds = string.Empty;
                            }

                            if (activityMatrix.activities[j].lowLevel.restTimeInSeconds == null)
                            {
                                activityMatrix.activities[j].lowLevel.restTimeInSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].medLevel.restTimeInSeconds == null)
                            {
                                activityMatrix.activities[j].medLevel.restTimeInSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].highLevel.restTimeInSeconds == null)
                            {
                                activityMatrix.activities[j].highLevel.restTimeInSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].lowLevel.timeInSeconds == null)
                            {
                                activityMatrix.activities[j].lowLevel.timeInSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].medLevel.timeInSeconds == null)
                            {
                                activityMatrix.activities[j].medLevel.timeInSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].highLevel.timeInSeconds == null)
                            {
                                activityMatrix.activities[j].highLevel.timeInSeconds = string.Empty;
                            }
                            if (activityMatrix.activities[j].lowLevel.totalRepetitions == null)
                            {
                                activityMatrix.activities[j].lowLevel.totalRepetitions = string.Empty;
                            }
                            if (activityMatrix.activities[j].medLevel.totalRepetitions == null)
                            {
                                activityMatrix.activities[j].medLevel.totalRepetitions = string.Empty;
                            }
                            if (activityMatrix.activities[j].highLevel.totalRepetitions == null)
                            {
                                activityMatrix.activities[j].highLevel.totalRepetitions = string.Empty;
                            }
                        }
                        }

                        // The delete toggles are cleared so a confirmation left over from another
                        // matrix cannot carry into this one, and then the editor opens.
                        deleteConformation1 = false;
                        deleteConformation2 = false;
                        internalState = InternalState.editing;
                        }

                        // The layout steps only after a button was drawn for a found matrix. With
                        // x stepping by 33% of the width on a 1000-pixel screen, x goes 0, 330,
                        // 660, then 990, which is past 670, so it wraps to 0 and y moves down 15%
                        // of the height. That gives three buttons per row.
                        if (bButtonAdded)
                        {
                            xOffset += Screen.width * 0.33f;
                            if (xOffset > Screen.width - (Screen.width * 0.33f))
                            {
                                xOffset = 0;
                                yOffset += Screen.height * 0.15f;
                            }

                            bButtonAdded = false;
                        }
                    }
                // The y offset of the last row becomes next pass's scroll content height.
                scrollSize = yOffset;

                GUI.EndScrollView();

                // Drawn after the scroll view, over its top edge, as a prompt above the buttons.
                GUI.Label(new Rect(0, Screen.height*0.15f, Screen.width, GUI.skin.label.CalcSize(new GUIContent("Please select a version to load:")).y * 1), "Please select a matrix to load:");

                break;
            case (InternalState.editing):

                switch (editorInternalState)
                {
                    #region General Editing
                    // The main menu: matrix name and version, save, delete, the three category
                    // lists, categories, search and back.
                    case (EditorInternalState.selectActivityType):
                        //Go to the other sides of the activity matrix, (Dynamic, Focus, Stability and Level Categories)
                        GUI.Label(new Rect(Screen.width * 0.46f, Screen.height *0.2f, Screen.width * 0.3f, Screen.height * 0.05f),"Main Menu", "InsightInformationText");

                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.035f, Screen.width * 0.125f, Screen.height * 0.05f), "Matrix Name", "InsightInformationText");
                        // Name and version are edited directly on activityMatrix, and SaveData
                        // builds the file name from them.
                        activityMatrix.matrixName = GUI.TextField(new Rect(Screen.width * 0.165f, Screen.height * 0.03f, Screen.width * 0.3f, Screen.height * 0.055f), activityMatrix.matrixName);

                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.09f, Screen.width*0.3f, Screen.height * 0.05f), "Version Number", "InsightInformationText");
                        activityMatrix.versionNumber = GUI.TextField(new Rect(Screen.width * 0.165f, Screen.height * 0.09f, Screen.width * 0.1f, Screen.height * 0.05f), activityMatrix.versionNumber);

                        // Opens the validator popup instead of writing; the file is written only
                        // from the popup's own Save button.
                        if (GUI.Button(middleButtonRect, saveButtonText, "RedButton"))
                        {
                            matrixVerification = true;
                        }

                        //Delete confirmation UI
                        deleteConformation1 = GUI.Toggle(new Rect(Screen.width * 0.7125f, Screen.height * 0.0875f, Screen.width * 0.1f, Screen.height * 0.06f), deleteConformation1, "Delete", "RedButton");

                        // While the first toggle is on, timerToFalse drops by Time.deltaTime on
                        // every OnGUI pass. When it reaches zero the first toggle is switched off
                        // and the timer rearmed at 10.
                        if (deleteConformation1)
                        {
                            timerToFalse -= Time.deltaTime;
                            deleteConformation2 = GUI.Toggle(new Rect(Screen.width * 0.825f, Screen.height * 0.0875f, Screen.width * 0.1f, Screen.height * 0.06f), deleteConformation2, "Sure?", "RedButton");

                            if (deleteConformation2)
                            {
                                // The path is the string form of the stored FileInfo. The state
                                // moves to load first, the file is removed, and RefreshMatrixNames
                                // then rebuilds info so the deleted file no longer gets a button.
                                string savePath = activityMatrix.filePath.ToString();

                                internalState = InternalState.load;

                                DeleteData(savePath);

                                if (!BuildID.IsMobileBuild())
                                {
                                    RefreshMatrixNames();
                                }
                            }
                        }

                        if (timerToFalse <= 0)
                        {
                            deleteConformation1 = false;
                            timerToFalse = 10f;
                        }


                        // Each category button points activeListOfActivities at the chosen list
                        // itself, not a copy, and records the category for the heading on the next
                        // screen.
                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.3f, Screen.width * 0.33f, Screen.height * 0.1f), "Dynamic", "RedButton"))
                        {
                            SetActivityCategory(Category.Dynamic);
                            activeListOfActivities = dynamicActivities;
                            editorInternalState = EditorInternalState.selectActivity;
                        }

                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.45f, Screen.width * 0.33f, Screen.height * 0.1f), "Focus", "RedButton"))
                        {
                            SetActivityCategory(Category.Focus);
                            activeListOfActivities = focusActivities;
                            editorInternalState = EditorInternalState.selectActivity;
                        }

                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.6f, Screen.width * 0.33f, Screen.height * 0.1f), "Stability", "RedButton"))
                        {
                            SetActivityCategory(Category.Stability);
                            activeListOfActivities = stabilityActivities;
                            editorInternalState = EditorInternalState.selectActivity;
                        }

                        //View and edit stimulation types
                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.75f, Screen.width * 0.33f, Screen.height * 0.1f), "Categories", "BlueButton"))
                        {
                            // Moves to the screen that chooses which stimulus lists to edit.
                            editorInternalState = EditorInternalState.selectStimulationCategory;
                        }
                    
                        // Files are re-read on the way back so a matrix just saved under a new
                        // name or version appears on the load screen.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            if (!BuildID.IsMobileBuild())
                            {
                                RefreshMatrixNames();
                            }
                            scrollPositionActivity = new Vector2(0, 0);
                            internalState = InternalState.load;
                        }

                        // The search screen searches activityMatrix.activities, so it also finds
                        // activities whose id fits no category.
                        if (GUI.Button(leftButtonRect, "Search", "RedButton"))
                        {
                            editorInternalState = EditorInternalState.search;
                        }

                        break;
                    // Chooses the category whose stimulus type and grading lists to edit, or the
                    // Other screen for the level list.
                    case (EditorInternalState.selectStimulationCategory):
                        //Go to the other sides of the activity matrix, (Dynamic, Focus, Stability and Level Categories)
                        GUI.Label(new Rect(Screen.width * 0.46f, Screen.height * 0.2f, Screen.width * 0.3f, Screen.height * 0.05f), "Categories", "InsightInformationText");

                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.035f, Screen.width * 0.125f, Screen.height * 0.05f), "Matrix Name", "InsightInformationText");
                        activityMatrix.matrixName = GUI.TextField(new Rect(Screen.width * 0.165f, Screen.height * 0.03f, Screen.width * 0.3f, Screen.height * 0.055f), activityMatrix.matrixName);

                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.09f, Screen.width * 0.3f, Screen.height * 0.05f), "Version Number", "InsightInformationText");
                        activityMatrix.versionNumber = GUI.TextField(new Rect(Screen.width * 0.165f, Screen.height * 0.09f, Screen.width * 0.1f, Screen.height * 0.05f), activityMatrix.versionNumber);

                        // Same as the main menu: only raises the validator popup.
                        if (GUI.Button(middleButtonRect, saveButtonText, "RedButton"))
                        {
                            matrixVerification = true;
                        }

                        // currentStimulationCategory decides which pair of matrix lists the next
                        // screen passes to the display helpers.
                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.3f, Screen.width * 0.33f, Screen.height * 0.1f), "Dynamic", "RedButton"))
                        {
                            currentStimulationCategory = Category.Dynamic;
                            editorInternalState = EditorInternalState.editStimulationCategory;
                        }

                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.45f, Screen.width * 0.33f, Screen.height * 0.1f), "Focus", "RedButton"))
                        {
                            currentStimulationCategory = Category.Focus;
                            editorInternalState = EditorInternalState.editStimulationCategory;
                        }

                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.6f, Screen.width * 0.33f, Screen.height * 0.1f), "Stability", "RedButton"))
                        {
                            currentStimulationCategory = Category.Stability;
                            editorInternalState = EditorInternalState.editStimulationCategory;
                        }

                        //Go to the other categories (levels)
                        if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), Screen.height * 0.75f, Screen.width * 0.33f, Screen.height * 0.1f), "Other", "BlueButton"))
                        {
                            // The Other screen edits levelList, which is shared by all categories.
                            editorInternalState = EditorInternalState.editOther;
                        }

                        // The name refresh runs on this Back even though it stays inside the
                        // editor.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            if (!BuildID.IsMobileBuild())
                            {
                                RefreshMatrixNames();
                            }
                            scrollPositionActivity = new Vector2(0, 0);
                            editorInternalState = EditorInternalState.selectActivityType;
                        }
                        break;
                    // Each category edits its own type and grading lists in place. Only Focus also
                    // shows the direction list.
                    case (EditorInternalState.editStimulationCategory):
                        //Display the current stimulation types for this category (dynamic, focus, stability)

                        //Display the options to edit/delete/add different stimulation types
                        if (currentStimulationCategory == Category.Dynamic)
                        {
                            DisplayStimulationTypes(activityMatrix.stimuliTypesListDynamic);
                            DisplayStimulationGrading(activityMatrix.stimuliGradingListDynamic);
                        }

                        if (currentStimulationCategory == Category.Focus)
                        {
                            DisplayStimulationTypes(activityMatrix.stimuliTypesListFocus);
                            DisplayStimulationGrading(activityMatrix.stimuliGradingListFocus);
                            DisplayStimulationDirection();
                        }

                        if (currentStimulationCategory == Category.Stability)
                        {
                            DisplayStimulationTypes(activityMatrix.stimuliTypesListStability);
                            DisplayStimulationGrading(activityMatrix.stimuliGradingListStability);
                        }

                        // Same save flow as the other screens.
                        if(GUI.Button(middleButtonRect, saveButtonText, "RedButton"))
                        {
                            matrixVerification = true;
                        }
                        // Returns to the category picker.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            if (!BuildID.IsMobileBuild())
                            {
                                RefreshMatrixNames();
                            }
                            scrollPositionActivity = new Vector2(0, 0);
                            editorInternalState = EditorInternalState.selectStimulationCategory;
                        }
                        break;
                    // Shows the name, version and the levelList editor.
                    case (EditorInternalState.editOther):

						GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.035f, Screen.width * 0.125f, Screen.height * 0.05f), "Matrix Name", "InsightInformationText");
						activityMatrix.matrixName = GUI.TextField(new Rect(Screen.width * 0.165f, Screen.height * 0.03f, Screen.width * 0.3f, Screen.height * 0.055f), activityMatrix.matrixName);

						GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.09f, Screen.width * 0.3f, Screen.height * 0.05f), "Version Number", "InsightInformationText");
						activityMatrix.versionNumber = GUI.TextField(new Rect(Screen.width * 0.165f, Screen.height * 0.09f, Screen.width * 0.1f, Screen.height * 0.05f), activityMatrix.versionNumber);

                        // yL_2 is the y position of each level field inside the scroll view,
                        // stepping 10% of the height per level.
                        float yL_2 = 0;
                        GUI.Box(new Rect(Screen.width * 0.32f, Screen.height * 0.1f, Screen.width * 0.3f, Screen.height * 0.8f), "Levels");
                        if (activityMatrix.levelList.Count > 0)
                        {
                            // The scroll view is drawn only when at least one level exists; the
                            // add button below is always shown.
                            scrollPositionLevelCategories = GUI.BeginScrollView(new Rect(Screen.width * 0.45f, Screen.height * 0.15f, Screen.width * 0.16f, Screen.height * 0.7f), scrollPositionLevelCategories, new Rect(Screen.width * 0.6f, Screen.height * 0f, Screen.width * 0f, Screen.height * 0.1f * (float)activityMatrix.levelList.Count));

                            for (int i = 0; i < activityMatrix.levelList.Count; i++)
                            {
                                // Each level is shown as text and parsed back on every pass.
                                // TryParse sets lev to 0 on failure, so typing "3a" or clearing
                                // the field stores 0, and the field shows "0" on the next pass.
                                string level = GUI.TextField(new Rect(Screen.width * 0.6f, yL_2, Screen.width * 0.05f, Screen.height * 0.05f), activityMatrix.levelList[i].ToString());

                                int lev = 0;
                                int.TryParse(level, out lev);
                                activityMatrix.levelList[i] = lev;
                                yL_2 += Screen.height * 0.1f;
                            }

                            GUI.EndScrollView();
                        }

                        // New levels start at 0. Duplicate values are allowed.
                        if (GUI.Button(new Rect(Screen.width * 0.32f, Screen.height * 0.91f, Screen.width * 0.3f, Screen.height * 0.08f), "Add new Level", "RedButton"))
                        {
                            activityMatrix.levelList.Add(0);

                        }

                        if (GUI.Button(middleButtonRect, saveButtonText, "RedButton"))
                        {
                            matrixVerification = true;
                        }
                        // Returns to the category picker.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            if (!BuildID.IsMobileBuild())
                            {
                                RefreshMatrixNames();
                            }
                            scrollPositionActivity = new Vector2(0, 0);
                            editorInternalState = EditorInternalState.selectStimulationCategory;
                        }
                        break;
                    #endregion
                    #region Editor Activities
                    // Lists the ids in activeListOfActivities as buttons, one per activity.
                    case (EditorInternalState.selectActivity):


                        //Choose the activity you would like to view
                        float yButton = 0;

                        GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.05f, Screen.width * 0.33f, Screen.height * 0.05f), ("Category: " + currentActivityCategory.ToString()), "InsightInformationText");

                        // The content height is 15.2% of the screen height per activity while the
                        // buttons step by 15%, so the last button fits inside the scrolled area.
                        int activeActivities = activeListOfActivities.Count;

                        scrollPositionActivity = GUI.BeginScrollView(new Rect(0, Screen.height * 0.15f, Screen.width, Screen.height - (Screen.height * 0.15f)),
                            scrollPositionActivity,
                            new Rect(0, 0f, Screen.width * 0.9f, (Screen.height * 0.152f) * activeActivities));

                        foreach (Activity entry in activeListOfActivities)
                        {
                            // Choosing from this list clears resultFromSearch, so Back on the
                            // editing pages leads here instead of to the search results.
                            if (GUI.Button(new Rect(Screen.width * 0.5f - (Screen.width * 0.33f * 0.5f), yButton, Screen.width * 0.33f, Screen.height * 0.1f), entry.id.ToString(), "RedButton"))
                            {
                                resultFromSearch = false;
                                selectedActivity = entry;
                                editorInternalState = EditorInternalState.editActivity;
                            }

                            yButton += Screen.height * 0.15f;
                        }
                        GUI.EndScrollView();
                        // Returns to the main menu.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            if (!BuildID.IsMobileBuild())
                            {
                                RefreshMatrixNames();
                            }
                            scrollPositionActivity = new Vector2(0, 0);
                            editorInternalState = EditorInternalState.selectActivityType;
                        }
                        break;
                    // The activity editor: id, tier values, limb and object toggles, and the text
                    // fields, all bound directly to selectedActivity.
                    case (EditorInternalState.editActivity):

                        GUI.Box(new Rect(Screen.width * 0.005f, Screen.height * 0.01f, Screen.width * 0.99f, Screen.height * 0.98f),string.Empty);

                        GUI.Label(new Rect(Screen.width * 0.275f, Screen.height * 0.025f, Screen.width * 0.13f, Screen.height * 0.05f), "ID", "InsightInformationText");
                        // Changing the id here does not move the activity between category lists
                        // until the matrix is loaded again.
                        selectedActivity.id = GUI.TextField(new Rect(Screen.width * 0.295f, Screen.height * 0.025f, Screen.width * 0.1f, Screen.height * 0.05f), selectedActivity.id);
                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.025f, Screen.width * 0.3f, Screen.height * 0.05f), activityMatrix.matrixName + "   Ver: " + activityMatrix.versionNumber, "InsightInformationText");

                        // The row labels put High at the top (25.5% of the height) and Low at the
                        // bottom (45.5%), matching the field rows drawn in the group below.
                        GUI.Box(new Rect(Screen.width * 0.01f, Screen.height * 0.455f, Screen.width * 0.051f, Screen.height * 0.05f), "Low");
                        GUI.Box(new Rect(Screen.width * 0.01f, Screen.height * 0.355f, Screen.width * 0.051f, Screen.height * 0.05f), "Med");
                        GUI.Box(new Rect(Screen.width * 0.01f, Screen.height * 0.255f, Screen.width * 0.051f, Screen.height * 0.05f), "High");
                        
						// Positions inside the group are relative to its top-left corner, which is
						// 5% of the width in and 1% of the height above the screen top.
						GUI.BeginGroup(new Rect(Screen.width * 0.05f, Screen.height * -0.01f, Screen.width * 1f, Screen.height * 1f));
                        {
                            GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.16f, Screen.width * 0.32f, Screen.height * 0.495f), string.Empty);

                            // The label font is set to 12 for the tier headings and restored after
                            // the last field. GUI.skin was set to skin at the top of OnGUI, so
                            // both refer to the same style.
                            int savedFontSize = GUI.skin.label.fontSize;
                            skin.label.fontSize = 12;

                            GUI.Label(new Rect(Screen.width * 0.015f, Screen.height * 0.17f, Screen.width * 0.1025f, Screen.height * 0.03f), "Repititions");


                            GUI.Label(new Rect(Screen.width * 0.015f, Screen.height * 0.21f, Screen.width * 0.05f, Screen.height * 0.43f), "Reps");
                            // In each column the three fields are High, Med and Low, top to
                            // bottom, and each writes straight into the matching Level string.
                            selectedActivity.highLevel.repetitions = GUI.TextField(new Rect(Screen.width * 0.019f, Screen.height * 0.265f, Screen.width * 0.0425f, Screen.height * 0.05f), selectedActivity.highLevel.repetitions);
                            selectedActivity.medLevel.repetitions = GUI.TextField(new Rect(Screen.width * 0.019f, Screen.height * 0.365f, Screen.width * 0.0425f, Screen.height * 0.05f), selectedActivity.medLevel.repetitions);
                            selectedActivity.lowLevel.repetitions = GUI.TextField(new Rect(Screen.width * 0.019f, Screen.height * 0.465f, Screen.width * 0.0425f, Screen.height * 0.05f), selectedActivity.lowLevel.repetitions);

                            GUI.Label(new Rect(Screen.width * 0.0675f, Screen.height * 0.21f, Screen.width * 0.05f, Screen.height * 0.43f), "RepSec");
                            selectedActivity.highLevel.repSeconds = GUI.TextField(new Rect(Screen.width * 0.071f, Screen.height * 0.265f, Screen.width * 0.0425f, Screen.height * 0.05f), selectedActivity.highLevel.repSeconds);
                            selectedActivity.medLevel.repSeconds = GUI.TextField(new Rect(Screen.width * 0.071f, Screen.height * 0.365f, Screen.width * 0.0425f, Screen.height * 0.05f), selectedActivity.medLevel.repSeconds);
                            selectedActivity.lowLevel.repSeconds = GUI.TextField(new Rect(Screen.width * 0.071f, Screen.height * 0.465f, Screen.width * 0.0425f, Screen.height * 0.05f), selectedActivity.lowLevel.repSeconds);


                            GUI.Label(new Rect(Screen.width * 0.125f, Screen.height * 0.17f, Screen.width * 0.06f, Screen.height * 0.47f), "Time(secs)");
                            selectedActivity.highLevel.timeInSeconds = GUI.TextField(new Rect(Screen.width * 0.1275f, Screen.height * 0.265f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.highLevel.timeInSeconds);
                            selectedActivity.medLevel.timeInSeconds = GUI.TextField(new Rect(Screen.width * 0.1275f, Screen.height * 0.365f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.medLevel.timeInSeconds);
                            selectedActivity.lowLevel.timeInSeconds = GUI.TextField(new Rect(Screen.width * 0.1275f, Screen.height * 0.465f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.lowLevel.timeInSeconds);

                            GUI.Label(new Rect(Screen.width * 0.195f, Screen.height * 0.17f, Screen.width * 0.06f, Screen.height * 0.47f), "RestTime");
                            selectedActivity.highLevel.restTimeInSeconds = GUI.TextField(new Rect(Screen.width * 0.1975f, Screen.height * 0.265f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.highLevel.restTimeInSeconds);
                            selectedActivity.medLevel.restTimeInSeconds = GUI.TextField(new Rect(Screen.width * 0.1975f, Screen.height * 0.365f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.medLevel.restTimeInSeconds);
                            selectedActivity.lowLevel.restTimeInSeconds = GUI.TextField(new Rect(Screen.width * 0.1975f, Screen.height * 0.465f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.lowLevel.restTimeInSeconds);

                            GUI.Label(new Rect(Screen.width * 0.265f, Screen.height * 0.17f, Screen.width * 0.06f, Screen.height * 0.47f), "Total Reps");
                            selectedActivity.highLevel.totalRepetitions = GUI.TextField(new Rect(Screen.width * 0.268f, Screen.height * 0.265f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.highLevel.totalRepetitions);
                            selectedActivity.medLevel.totalRepetitions = GUI.TextField(new Rect(Screen.width * 0.268f, Screen.height * 0.365f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.medLevel.totalRepetitions);
                            selectedActivity.lowLevel.totalRepetitions = GUI.TextField(new Rect(Screen.width * 0.268f, Screen.height * 0.465f, Screen.width * 0.052f, Screen.height * 0.05f), selectedActivity.lowLevel.totalRepetitions);

							// Restores the font size saved before the group, so later labels are
							// not drawn at 12.
							skin.label.fontSize = savedFontSize;
						}
						GUI.EndGroup();
						
                        // The group starts 18.65% of the screen height above the top edge, so the
                        // child y values below end up higher on screen than they read.
                        GUI.BeginGroup(new Rect(Screen.width * 0.375f, Screen.height * -0.1865f, Screen.width * 1f, Screen.height * 1f));
                        {
                            // Small upward nudge applied to the limb row only.
                            float shiftUp = -0.013f;
                            //Activity Limbs
                            GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * (0.35f + shiftUp), Screen.width * 0.425f, Screen.height * 0.08f), "Limbs");
                            // Each toggle writes straight into selectedActivity.limbs, the same
                            // fields the search screen's limb options read.
                            selectedActivity.limbs.arms = GUI.Toggle(new Rect(Screen.width * 0.015f, Screen.height * (0.39f + shiftUp), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.arms, "Arms");
                            selectedActivity.limbs.legs = GUI.Toggle(new Rect(Screen.width * 0.075f, Screen.height * (0.39f + shiftUp), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.legs, "Legs");
                            selectedActivity.limbs.trunk = GUI.Toggle(new Rect(Screen.width * 0.135f, Screen.height * (0.39f + shiftUp), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.trunk, "Trunk");
                            selectedActivity.limbs.head = GUI.Toggle(new Rect(Screen.width * 0.195f, Screen.height * (0.39f + shiftUp), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.head, "Head");
                            selectedActivity.limbs.eyesClosed = GUI.Toggle(new Rect(Screen.width * 0.255f, Screen.height * (0.39f + shiftUp), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.eyesClosed, "          EyesClosed");
                            selectedActivity.limbs.sitting = GUI.Toggle(new Rect(Screen.width * 0.355f, Screen.height * (0.39f + shiftUp), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.sitting, "   Sitting");


                            //Activity Objects
                            float offsetY = -0.066f;
                            // The objects row, moved up by offsetY.
                            GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * (0.485f + offsetY), Screen.width * 0.425f, Screen.height * 0.08f), "Objects");
                            // Chair, table and pen are stored in limbs. The search screen's object
                            // options read these same fields.
                            selectedActivity.limbs.chair = GUI.Toggle(new Rect(Screen.width * 0.015f, Screen.height * (0.525f + offsetY), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.chair, "Chair");
                            selectedActivity.limbs.table = GUI.Toggle(new Rect(Screen.width * 0.075f, Screen.height * (0.525f + offsetY), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.table, "Table");
                            selectedActivity.limbs.pen = GUI.Toggle(new Rect(Screen.width * 0.135f, Screen.height * (0.525f + offsetY), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.pen, "Pen");
                            // Holding Pen appears only while Pen is ticked. Unticking Pen hides it
                            // but leaves holdingPen with its last value.
                            if (selectedActivity.limbs.pen)
                            {
                                selectedActivity.limbs.holdingPen = GUI.Toggle(new Rect(Screen.width * 0.185f, Screen.height * (0.525f + offsetY), Screen.width * 0.0175f, Screen.height * 0.035f), selectedActivity.limbs.holdingPen, "          Holding Pen");
                            }
                            // The chair position grid appears only while Chair is ticked, and it
                            // returns an index into the four chairPositions labels.
                            if (selectedActivity.limbs.chair)
                            {
                                selectedActivity.limbs.chairPos = GUI.SelectionGrid(new Rect(Screen.width * 0.185f, Screen.height * (0.485f + offsetY), Screen.width * 0.25f, Screen.height * (0.045f)), selectedActivity.limbs.chairPos, selectedActivity.limbs.chairPositions, 4, "RedButton");
                            }
                        }
                        GUI.EndGroup();


                        GUI.Label(new Rect(Screen.width * 0.815f, Screen.height * 0.15f, Screen.width * 0.175f, Screen.height * 0.1625f), "Movement Tag");

                        // A single-line TextField drawn in the TextArea style.
                        selectedActivity.movementTag = GUI.TextField(new Rect(Screen.width * 0.82f, Screen.height * 0.19f, Screen.width * 0.165f, Screen.height * 0.1125f), selectedActivity.movementTag, "TextArea");
                        //Brain Skill Targeted Text area
                        GUI.Label(new Rect(Screen.width * 0.3845f, Screen.height * 0.315f, Screen.width * 0.3475f, Screen.height * 0.33f), "Brain Skill Targeted");
                        // VerifyMatrix reports this field when it is empty.
                        selectedActivity.brainSkillsTargeted = GUI.TextArea(new Rect(Screen.width * 0.39f, Screen.height * 0.355f, Screen.width * 0.33f, Screen.height * 0.275f), selectedActivity.brainSkillsTargeted);


                        //Aim text area
                        GUI.Label(new Rect(Screen.width * 0.735f, Screen.height * 0.315f, Screen.width * 0.255f, Screen.height * 0.33f), "Aim");
                        // Another TextField drawn in the TextArea style.
                        selectedActivity.aimText = GUI.TextField(new Rect(Screen.width * 0.74f, Screen.height * 0.355f, Screen.width * 0.245f, Screen.height * 0.275f), selectedActivity.aimText, "TextArea");

                        //Activity Text Area
                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.65f, Screen.width * 0.98f, Screen.height * 0.33f), "Activity Text");
                        // The markup tags in this text are what VerifyMatrix checks against the
                        // tier values.
                        selectedActivity.activityText = GUI.TextArea(new Rect(Screen.width * 0.015f, Screen.height * 0.69f, Screen.width * 0.97f, Screen.height * 0.28f), selectedActivity.activityText);

                        //Move to Activty Stimuli Page
                        //Move to activity other
                        if (GUI.Button(new Rect(Screen.width * 0.6f, Screen.height * 0.025f, Screen.width * 0.1f, Screen.height * 0.055f), "Stimuli", "BlueButton"))
                        {
                            // Opens the page with the seven pick lists for stimuli, gradings and
                            // direction.
                            editorInternalState = EditorInternalState.editActivityStimuli;
                        }
                        if (GUI.Button(new Rect(Screen.width * 0.485f, Screen.height * 0.025f, Screen.width * 0.1f, Screen.height * 0.055f), "Other", "BlueButton"))
                        {
                            // Opens the page for choosing the activity's level from levelList.
                            editorInternalState = EditorInternalState.editActivityOther;
                        }

                        //Check if your in search mode or not, first....
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            //Check for the search state here
                            if (resultFromSearch)
                            {
                                // resultFromSearch is set by the Search button and cleared by the
                                // activity list, so Back returns to wherever the activity was
                                // opened from.
                                editorInternalState = EditorInternalState.searchComplete;
                            }
                            else
                            {
                                editorInternalState = EditorInternalState.selectActivity;
                            }
                        }

						// Raises the validator popup for the whole matrix, not just this activity.
						if(GUI.Button(middleButtonRect, saveButtonText, "RedButton"))
						{
                            matrixVerification = true;
						}

                        // Turns controls back on for the rest of this pass, so the quit button
                        // drawn after the switch responds even while guiEnabled is false.
                        GUI.enabled = true;

                        break;
                    // Shows the activity's current level as a label above a scroll list of the
                    // matrix's levels.
                    case (EditorInternalState.editActivityOther):

                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.01f, Screen.width * 0.23f, Screen.height * 0.05f), selectedActivity.id);

                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.1f, Screen.width * 0.23f, Screen.height * 0.4f), "Levels");
                        // The current value, drawn above the scroll view.
                        GUI.Label(new Rect(Screen.width * 0.02f, Screen.height * 0.15f, Screen.width * 0.21f, Screen.height * 0.33f), selectedActivity.level.ToString());

                        // The first button's y position, which matches the top of the scroll
                        // content rect at 15% of the height.
                        float myOffsetL = Screen.height * 0.15f;
                        // The content height is 8% of the height per level while the buttons step
                        // by 7.5%.
                        scrollPositionLevelActivity = GUI.BeginScrollView(new Rect(Screen.width * 0.02f, Screen.height * 0.2f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionLevelActivity,
                            new Rect(Screen.width * 0.02f, Screen.height * 0.15f, Screen.width * 0f, Screen.height * 0.08f * (float)activityMatrix.levelList.Count));

                        for (int i = 0; i < activityMatrix.levelList.Count; i++)
                        {

                            int level = activityMatrix.levelList[i];
                            // Clicking copies the level value into the activity; later edits to
                            // levelList do not change it.
                            if (GUI.Button(new Rect(Screen.width * 0.025f, myOffsetL, Screen.width * 0.165f, Screen.height * 0.05f), level.ToString(), "BlueButton"))
                            {
                                selectedActivity.level = activityMatrix.levelList[i];
                            }
                            myOffsetL += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();

                        // From search results this goes back to the results; otherwise it goes
                        // back to the activity editor.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            scrollPositionActivity = new Vector2(0, 0);
                            if (resultFromSearch)
                            {
                                editorInternalState = EditorInternalState.searchComplete;
                            }
                            else
                            {
                                editorInternalState = EditorInternalState.editActivity;
                            }
                        }

                        if (GUI.Button(middleButtonRect, saveButtonText, "RedButton"))
                        {
                            // This screen and the stimuli screen set matrixVerification, so the
                            // popup is drawn on every pass until its Save or Back button clears it.
                            matrixVerification = true;
                        }
                        break;
                    // Seven pick lists, each showing the current value as a label above a scroll
                    // list of buttons. Clicking a button copies that list entry into
                    // selectedActivity. The lists come from the matrix-level editors, so an empty
                    // matrix list shows no buttons.
                    case (EditorInternalState.editActivityStimuli):
                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.01f, Screen.width * 0.23f, Screen.height * 0.05f), selectedActivity.id);

                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.1f, Screen.width * 0.23f, Screen.height * 0.4f), "Dynamic Stimulation");
                        GUI.Label(new Rect(Screen.width * 0.02f, Screen.height * 0.15f, Screen.width * 0.21f, Screen.height * 0.33f), selectedActivity.stimulusDynamic);

                        // Each list keeps its own running y position, stepping 7.5% of the height
                        // per button.
                        float yPos = Screen.height * 0.15f;
                        scrollPositionStimuliDynamicActivity = GUI.BeginScrollView(new Rect(Screen.width * 0.02f, Screen.height * 0.2f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionStimuliDynamicActivity,
                            new Rect(Screen.width * 0.02f, Screen.height * 0.15f, Screen.width * 0f, Screen.height * 0.05f * (float)activityMatrix.stimuliTypesListDynamic.Count));

                        for (int i = 0; i < activityMatrix.stimuliTypesListDynamic.Count; i++)
                        {

                            // Copies the string, so later renaming in the matrix list does not
                            // reach this activity.
                            if (GUI.Button(new Rect(Screen.width * 0.025f, yPos, Screen.width * 0.165f, Screen.height * 0.05f), activityMatrix.stimuliTypesListDynamic[i], "BlueButton"))
                            {
                                selectedActivity.stimulusDynamic = activityMatrix.stimuliTypesListDynamic[i];
                            }
                            yPos += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();

                        GUI.Label(new Rect(Screen.width * 0.26f, Screen.height * 0.1f, Screen.width * 0.23f, Screen.height * 0.4f), "Dynamic Grading");
                        GUI.Label(new Rect(Screen.width * 0.27f, Screen.height * 0.15f, Screen.width * 0.21f, Screen.height * 0.33f),selectedActivity.gradingDynamic.ToString());

                        float yPos2 = Screen.height * 0.15f;
                        scrollPositionGradingDynamicActivity = GUI.BeginScrollView(new Rect(Screen.width * 0.27f, Screen.height * 0.2f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionGradingDynamicActivity,
                            new Rect(Screen.width * 0.27f, Screen.height * 0.15f, Screen.width * 0f, Screen.height * 0.05f * (float)activityMatrix.stimuliGradingListDynamic.Count));

                        for (int i = 0; i < activityMatrix.stimuliGradingListDynamic.Count; i++)
                        {
                            int level = activityMatrix.stimuliGradingListDynamic[i];
                            if (GUI.Button(new Rect(Screen.width * 0.275f, yPos2, Screen.width * 0.165f, Screen.height * 0.05f), level.ToString(), "BlueButton"))
                            {
                                // The grading is copied as an int value.
                                selectedActivity.gradingDynamic = activityMatrix.stimuliGradingListDynamic[i];

                            }
                            yPos2 += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();

                        GUI.Label(new Rect(Screen.width * 0.51f, Screen.height * 0.1f, Screen.width * 0.23f, Screen.height * 0.4f), "Focus Stimulation");
                        GUI.Label(new Rect(Screen.width * 0.52f, Screen.height * 0.15f, Screen.width * 0.21f, Screen.height * 0.33f), selectedActivity.stimulusFocus);

                        float yPos3 = Screen.height * 0.15f;
                        scrollPositionStimuliFocusActivity = GUI.BeginScrollView(new Rect(Screen.width * 0.52f, Screen.height * 0.2f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionStimuliFocusActivity,
                            new Rect(Screen.width * 0.52f, Screen.height * 0.15f, Screen.width * 0f, Screen.height * 0.05f * (float)activityMatrix.stimuliTypesListFocus.Count));

                        for (int i = 0; i < activityMatrix.stimuliTypesListFocus.Count; i++)
                        {

                            if (GUI.Button(new Rect(Screen.width * 0.525f, yPos3, Screen.width * 0.165f, Screen.height * 0.05f), activityMatrix.stimuliTypesListFocus[i], "BlueButton"))
                            {
                                // Same copy as for the dynamic stimulus, from the Focus list.
                                selectedActivity.stimulusFocus = activityMatrix.stimuliTypesListFocus[i];
                            }
                            yPos3 += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();

                        GUI.Label(new Rect(Screen.width * 0.76f, Screen.height * 0.1f, Screen.width * 0.23f, Screen.height * 0.4f), "Focus Grading");
                        GUI.Label(new Rect(Screen.width * 0.77f, Screen.height * 0.15f, Screen.width * 0.21f, Screen.height * 0.33f),selectedActivity.gradingFocus.ToString());

                        float yPos4 = Screen.height * 0.15f;
                        scrollPositionGradingFocusActivity = GUI.BeginScrollView(new Rect(Screen.width * 0.77f, Screen.height * 0.2f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionGradingFocusActivity,
                            new Rect(Screen.width * 0.52f, Screen.height * 0.15f, Screen.width * 0f, Screen.height * 0.05f * (float)activityMatrix.stimuliGradingListFocus.Count));

                        for (int i = 0; i < activityMatrix.stimuliGradingListFocus.Count; i++)
                        {
                            int level = activityMatrix.stimuliGradingListFocus[i];
                            if (GUI.Button(new Rect(Screen.width * 0.525f, yPos4, Screen.width * 0.165f, Screen.height * 0.05f), level.ToString(), "BlueButton"))
                            {
                                selectedActivity.gradingFocus = activityMatrix.stimuliGradingListFocus[i];

                            }
                            yPos4 += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();

                        GUI.Label(new Rect(Screen.width * 0.76f, Screen.height * 0.54f, Screen.width * 0.23f, Screen.height * 0.4f), "Focus Direction");
                        GUI.Label(new Rect(Screen.width * 0.77f, Screen.height * 0.59f, Screen.width * 0.21f, Screen.height * 0.33f), selectedActivity.directionFocus);


                        float yPos5 = Screen.height * 0.59f;
                        scrollPositionStimuliDirection = GUI.BeginScrollView(new Rect(Screen.width * 0.77f, Screen.height * 0.64f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionStimuliDirection,
                            new Rect(Screen.width * 0.77f, Screen.height * 0.59f, Screen.width * 0f, Screen.height * 0.05f * (float)activityMatrix.stimuliDirectionList.Count));

                        for (int i = 0; i < activityMatrix.stimuliDirectionList.Count; i++)
                        {
                            // The direction list is shared by the matrix, not per category.
                            if (GUI.Button(new Rect(Screen.width * 0.775f, yPos5, Screen.width * 0.165f, Screen.height * 0.05f), activityMatrix.stimuliDirectionList[i], "BlueButton"))
                            {
                                selectedActivity.directionFocus = activityMatrix.stimuliDirectionList[i];
                            }
                            yPos5 += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();


                        GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.54f, Screen.width * 0.23f, Screen.height * 0.4f), "Stability Stimulation");
                        GUI.Label(new Rect(Screen.width * 0.02f, Screen.height * 0.59f, Screen.width * 0.21f, Screen.height * 0.33f), selectedActivity.stimulusStability);

                        float yPos6 = Screen.height * 0.59f;
                        scrollPositionStimuliStabilityActivity = GUI.BeginScrollView(new Rect(Screen.width * 0.02f, Screen.height * 0.64f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionStimuliStabilityActivity,
                            new Rect(Screen.width * 0.02f, Screen.height * 0.59f, Screen.width * 0f, Screen.height * 0.05f * (float)activityMatrix.stimuliTypesListStability.Count));

                        for (int i = 0; i < activityMatrix.stimuliTypesListStability.Count; i++)
                        {

                            if (GUI.Button(new Rect(Screen.width * 0.025f, yPos6, Screen.width * 0.165f, Screen.height * 0.05f), activityMatrix.stimuliTypesListStability[i], "BlueButton"))
                            {
                                // Same copy as for the other stimuli, from the Stability list.
                                selectedActivity.stimulusStability = activityMatrix.stimuliTypesListStability[i];
                            }
                            yPos6 += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();

                        GUI.Label(new Rect(Screen.width * 0.26f, Screen.height * 0.54f, Screen.width * 0.23f, Screen.height * 0.4f), "Stability Grading");
                        GUI.Label(new Rect(Screen.width * 0.27f, Screen.height * 0.59f, Screen.width * 0.21f, Screen.height * 0.33f), selectedActivity.gradingStability.ToString());

                        float yPos7 = Screen.height * 0.59f;
                        scrollPositionGradingStabilityActivity = GUI.BeginScrollView(new Rect(Screen.width * 0.27f, Screen.height * 0.64f, Screen.width * 0.21f, Screen.height * 0.28f),
                            scrollPositionGradingStabilityActivity,
                            new Rect(Screen.width * 0.27f, Screen.height * 0.59f, Screen.width * 0f, Screen.height * 0.05f * (float)activityMatrix.stimuliGradingListStability.Count));

                        for (int i = 0; i < activityMatrix.stimuliGradingListStability.Count; i++)
                        {
                            int level = activityMatrix.stimuliGradingListStability[i];
                            if (GUI.Button(new Rect(Screen.width * 0.275f, yPos7, Screen.width * 0.165f, Screen.height * 0.05f), level.ToString(), "BlueButton"))
                            {
                                selectedActivity.gradingStability = activityMatrix.stimuliGradingListStability[i];

                            }
                            yPos7 += Screen.height * 0.075f;
                        }

                        GUI.EndScrollView();

                        // From search results this goes back to the results; otherwise it goes
                        // back to the activity editor.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            scrollPositionActivity = new Vector2(0, 0);
                            if (resultFromSearch)
                            {
                                editorInternalState = EditorInternalState.searchComplete;
                            }
                            else
                            {
                                editorInternalState = EditorInternalState.editActivity;
                            }
                        }

                        // Raises the validator popup for the whole matrix.
                        if (GUI.Button(middleButtonRect, saveButtonText, "RedButton"))
                        {
                            matrixVerification = true;
                        }
                        break;
                    #endregion

                    #region Search Pages
                    // The search screen: one text field, the option toggles, and a Search button
                    // that fills searchEntries.
                    case (EditorInternalState.search):

                        //Set up the search function
                        //Search bar
                        GUI.SetNextControlName("searchTextField"); // (Text field name for search.)
                        // The control name set just above lets the repaint check below tell
                        // whether this field has keyboard focus.
                        searchString = GUI.TextField(new Rect(Screen.width * 0.01f, Screen.height * 0.12f, Screen.width * 0.4f, Screen.height * 0.07f), searchString);
                        // Runs only on the repaint event. A focused field that still holds the
                        // placeholder is emptied, and an unfocused empty field gets the
                        // placeholder back. The placeholder is ordinary text, so searching without
                        // typing searches for "search...".
                        if (Event.current.type == EventType.Repaint)
                        {
                            if (GUI.GetNameOfFocusedControl() == "searchTextField")
                            {
                                if (searchString == searchStringDefault)
                                {
                                    searchString = string.Empty;
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(searchString))
                                {
                                    searchString = searchStringDefault; //Nice little hint for the user telling them to search
                                }
                            }
                        }

                        #region Search Options
                        //Search options
                        GUI.Box(new Rect(Screen.width * 0.001f, Screen.height * 0.001f, Screen.width * 0.72f, Screen.height * 0.33f), "Text Search");

                        //Option search ID
                        GUI.Box(new Rect(Screen.width * 0.414f, Screen.height * 0.005f, Screen.width * 0.3f, Screen.height * 0.11f), "General");
                        // Each toggle stores its state in a field, so the options stay set across
                        // searches and screen changes.
                        searchByID = GUI.Toggle(new Rect(Screen.width * 0.415f, Screen.height * 0.05f, Screen.width * 0.015f, Screen.height * 0.025f), searchByID, "ID", "InsightToggle3");

                        //Search by Movement tag
                        searchByMovement = GUI.Toggle(new Rect(Screen.width * 0.46f, Screen.height * 0.05f, Screen.width * 0.015f, Screen.height * 0.025f), searchByMovement, "Movement Tag", "InsightToggle3");

                        //Search by aim text
                        searchByAim = GUI.Toggle(new Rect(Screen.width * 0.57f, Screen.height * 0.05f, Screen.width * 0.015f, Screen.height * 0.025f), searchByAim, "Aim", "InsightToggle3");

                        //Search by activity text
                        searchByText = GUI.Toggle(new Rect(Screen.width * 0.62f, Screen.height * 0.05f, Screen.width * 0.015f, Screen.height * 0.025f), searchByText, "Activity Text", "InsightToggle3");

                        //Search by level 
                        searchByLevel = GUI.Toggle(new Rect(Screen.width * 0.415f, Screen.height * 0.08f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLevel, "Level", "InsightToggle3");

                        //Box for low section of the editor
                        GUI.Box(new Rect(Screen.width * 0.414f, Screen.height * 0.12f, Screen.width * 0.3f, Screen.height * 0.1f), "Low");

                        //Option search reps
                        searchByLowReps = GUI.Toggle(new Rect(Screen.width * 0.415f, Screen.height * 0.16f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLowReps, "Reps", "InsightToggle3");

                        //Search by restime
                        searchByLowRestTime = GUI.Toggle(new Rect(Screen.width * 0.47f, Screen.height * 0.16f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLowRestTime, "RestTime", "InsightToggle3");

                        //Search by time
                        searchByLowTime = GUI.Toggle(new Rect(Screen.width * 0.56f, Screen.height * 0.16f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLowTime, "Time", "InsightToggle3");

                        //Search by total reps
                        searchByLowTotalReps = GUI.Toggle(new Rect(Screen.width * 0.62f, Screen.height * 0.16f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLowTotalReps, "Total Reps", "InsightToggle3");

                        //Box for high section of the editor
                        GUI.Box(new Rect(Screen.width * 0.414f, Screen.height * 0.225f, Screen.width * 0.3f, Screen.height * 0.1f), "High");

                        //Option search reps
                        searchByHighReps = GUI.Toggle(new Rect(Screen.width * 0.415f, Screen.height * 0.26f, Screen.width * 0.015f, Screen.height * 0.025f), searchByHighReps, "Reps", "InsightToggle3") ;

                        //Search by restime
                        searchByHighRestTime = GUI.Toggle(new Rect(Screen.width * 0.47f, Screen.height * 0.26f, Screen.width * 0.015f, Screen.height * 0.025f), searchByHighRestTime, "RestTime", "InsightToggle3");

                        //Search by time
                        searchByHighTime = GUI.Toggle(new Rect(Screen.width * 0.56f, Screen.height * 0.26f, Screen.width * 0.015f, Screen.height * 0.025f), searchByHighTime, "Time", "InsightToggle3");

                        //Search by total reps
                        searchByHighTotalReps = GUI.Toggle(new Rect(Screen.width * 0.62f, Screen.height * 0.26f, Screen.width * 0.015f, Screen.height * 0.025f), searchByHighTotalReps, "Total Reps", "InsightToggle3");

                        //Stimulus type box
                        GUI.Box(new Rect(Screen.width * 0.005f, Screen.height * 0.2f, Screen.width * 0.4f, Screen.height * 0.125f), "Stimuli" );

                        //Option search dynamic stimuli type
                        searchByStimDynamic = GUI.Toggle(new Rect(Screen.width * 0.01f, Screen.height * 0.23f, Screen.width * 0.015f, Screen.height * 0.025f), searchByStimDynamic, "Dynamic Type", "InsightToggle3");

                        //Option search focus stimuli type
                        searchByStimFocus = GUI.Toggle(new Rect(Screen.width * 0.13f, Screen.height * 0.23f, Screen.width * 0.015f, Screen.height * 0.025f), searchByStimFocus, "Focus Type", "InsightToggle3");

                        //Option search stability stimuli type
                        searchByStimStability = GUI.Toggle(new Rect(Screen.width * 0.24f, Screen.height * 0.23f, Screen.width * 0.015f, Screen.height * 0.025f), searchByStimStability, "Stability Type", "InsightToggle3");

                        //Option dynamic grading
                        searchByGradingDynamic= GUI.Toggle(new Rect(Screen.width * 0.01f, Screen.height * 0.26f, Screen.width * 0.015f, Screen.height * 0.025f), searchByGradingDynamic, "Dynamic Grading", "InsightToggle3");

                        //Option focus grading
                        searchByGradingFocus = GUI.Toggle(new Rect(Screen.width * 0.13f, Screen.height * 0.26f, Screen.width * 0.015f, Screen.height * 0.025f), searchByGradingFocus, "Focus Grading", "InsightToggle3");

                        //Option stability grading
                        searchByGradingStability = GUI.Toggle(new Rect(Screen.width * 0.24f, Screen.height * 0.26f, Screen.width * 0.015f, Screen.height * 0.025f), searchByGradingStability, "Stability Grading", "InsightToggle3");

                        //Option search focus direction
                        searchByDirectionFocus= GUI.Toggle(new Rect(Screen.width * 0.13f, Screen.height * 0.29f, Screen.width * 0.015f, Screen.height * 0.025f), searchByDirectionFocus, "Focus Direction", "InsightToggle3");

                        //Box for a different options.
                        GUI.Box(new Rect(Screen.width * 0.001f, Screen.height * 0.35f, Screen.width * 0.72f, Screen.height * 0.17f), "Other Search Options");


                        //Box for the limbs select
                        GUI.Box(new Rect(Screen.width * 0.005f, Screen.height * 0.4f, Screen.width * 0.35f, Screen.height * 0.1f), "Limbs");

                        // The limb toggles add activities by flag alone, whatever is in the search
                        // field.
                        searchByLimbsArms = GUI.Toggle(new Rect(Screen.width * 0.01f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLimbsArms, "Arms", "InsightToggle3");

                        searchByLimbsLegs = GUI.Toggle(new Rect(Screen.width * 0.06f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLimbsLegs, "Legs", "InsightToggle3");

                        searchByLimbsHead = GUI.Toggle(new Rect(Screen.width * 0.11f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLimbsHead, "Head", "InsightToggle3");

                        searchByLimbsTrunk = GUI.Toggle(new Rect(Screen.width * 0.16f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLimbsTrunk, "Trunk", "InsightToggle3");

                        searchByLimbsEyesClosed = GUI.Toggle(new Rect(Screen.width * 0.21f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLimbsEyesClosed, "Eyes Closed", "InsightToggle3");

                        searchByLimbsSitting = GUI.Toggle(new Rect(Screen.width * 0.3f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByLimbsSitting, "Sitting", "InsightToggle3");

                        //Box for the object section
                        GUI.Box(new Rect(Screen.width * 0.414f, Screen.height * 0.4f, Screen.width * 0.3f, Screen.height * 0.1f), "Objects");

                        // These read the object flags stored on Activity.limbs.
                        searchByObjectsChair = GUI.Toggle(new Rect(Screen.width * 0.415f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByObjectsChair, "Chair", "InsightToggle3");

                        searchByObjectsTable = GUI.Toggle(new Rect(Screen.width * 0.48f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByObjectsTable, "Table", "InsightToggle3");

                        searchByObjectsPen = GUI.Toggle(new Rect(Screen.width * 0.55f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByObjectsPen, "Pen", "InsightToggle3");

                        searchByObjectsHoldingPen = GUI.Toggle(new Rect(Screen.width * 0.6f, Screen.height * 0.45f, Screen.width * 0.015f, Screen.height * 0.025f), searchByObjectsHoldingPen, "Holding Pen", "InsightToggle3");
                        #endregion
                        //Search button
                        if (GUI.Button(middleButtonRect, "Search", "RedButton"))
                        {
                            // Sets the flag that makes Back on the activity pages return to these
                            // results.
                            resultFromSearch = true;
                            // Results from the previous search are dropped before this one runs.
                            searchEntries.Clear();
                            // Text tests compare lowered strings, so "Reach" and "reach" give the
                            // same matches.
                            string lowerSearch = searchString.ToLower();

                            // The tests are alternatives, each applied on its own. An activity
                            // that passes two checked tests is added twice and listed twice. With
                            // no test checked the result list is empty. An empty search string
                            // matches every activity on the substring tests, because IndexOf of an
                            // empty string returns 0.
                            foreach (Activity activity in activityMatrix.activities)
                            {

                                string activityText;

                                if (searchByID)
                                {
                                    // A missing id is treated as empty text, which matches only an
                                    // empty search string.
                                    activityText = (activity.id ?? string.Empty).ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByMovement)
                                {
                                    activityText = (activity.movementTag ?? string.Empty).ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        Debug.Log("String found = " + activity.movementTag);
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByText)
                                {
                                    activityText = (activity.activityText ?? string.Empty).ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        Debug.Log("String found = " + activity.activityText);
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByAim)
                                {
                                    // Unlike the fields above, aimText is lowered without a null
                                    // fallback; the load path and Activity's own initializer leave
                                    // it as a string.
                                    activityText = activity.aimText.ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        Debug.Log("String found = " + activity.aimText);
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByLevel)
                                {
                                    // The level must equal the search text exactly: "2" finds 2,
                                    // and "02" finds nothing.
                                    activityText = activity.level.ToString().ToLower();

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByStimDynamic)
                                {
                                    // The stimulus strings were made non-null on load, so ToLower
                                    // can be called on them directly.
                                    activityText = activity.stimulusDynamic.ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByStimFocus)
                                {
                                    activityText = activity.stimulusFocus.ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByStimStability)
                                {
                                    activityText = activity.stimulusStability.ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByGradingDynamic)
                                {
                                    // An exact comparison with the grading number written as a
                                    // string.
                                    activityText = activity.gradingDynamic.ToString().ToLower();

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByGradingFocus)
                                {
                                    activityText = activity.gradingFocus.ToString().ToLower();

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByGradingStability)
                                {
                                    activityText = activity.gradingStability.ToString().ToLower();

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByDirectionFocus)
                                {
                                    // A substring test on the direction chosen on the stimuli
                                    // page.
                                    activityText = activity.directionFocus.ToLower();
                                    int compare = activityText.IndexOf(lowerSearch);

                                    if (compare != -1)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                if (searchByLowReps)
                                {
                                    // Compared exactly with the lowered search text; the stored
                                    // value is not lowered or trimmed.
                                    activityText = activity.lowLevel.repetitions;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }
                                if (searchByLowRestTime)
                                {
                                    activityText = activity.lowLevel.restTimeInSeconds;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }
                                if (searchByLowTime)
                                {
                                    activityText = activity.lowLevel.timeInSeconds;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }
                                if (searchByLowTotalReps)
                                {
                                    activityText = activity.lowLevel.totalRepetitions;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }
                                // The High options work like the Low ones, using highLevel.
                                if (searchByHighReps)
                                {
                                    activityText = activity.highLevel.repetitions;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }
                                 if (searchByHighRestTime)
                                {
                                    activityText = activity.highLevel.restTimeInSeconds;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }
                                 if (searchByHighTime)
                                {
                                    activityText = activity.highLevel.timeInSeconds;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }
                                 if (searchByHighTotalReps)
                                {
                                    activityText = activity.highLevel.totalRepetitions;

                                    if (lowerSearch == activityText)
                                    {
                                        searchEntries.Add(activity);
                                    }
                                }

                                // The limb and object tests ignore the search text; each checked
                                // flag adds every activity that has that flag set.
                                if (searchByLimbsArms && activity.limbs.arms == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if (searchByLimbsEyesClosed && activity.limbs.eyesClosed == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByLimbsHead && activity.limbs.head == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByLimbsLegs && activity.limbs.legs == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByLimbsSitting && activity.limbs.sitting == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByLimbsTrunk && activity.limbs.trunk == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByObjectsChair && activity.limbs.chair == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByObjectsHoldingPen && activity.limbs.holdingPen == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByObjectsPen && activity.limbs.pen == true)
                                {
                                    searchEntries.Add(activity);
                                }
                                if(searchByObjectsTable && activity.limbs.table == true)
                                {
                                    searchEntries.Add(activity);
                                }
                            }
                            // Changing state and returning ends this pass early. The quit button
                            // and the validator popup are skipped this pass, and the results
                            // screen is drawn from the next pass.
                            editorInternalState = EditorInternalState.searchComplete;
                            return;
                        }

                        // Leaves search for the main menu; searchEntries and the option toggles
                        // keep their values.
                        if (GUI.Button(rightButtonRect, "Back", "RedButton"))
                        {
                            editorInternalState = EditorInternalState.selectActivityType;
                        }
                        
                        break;
                    // The results screen: a Back button, then each match's id, text and a button
                    // that opens it.
                    case (EditorInternalState.searchComplete):
                        {
                            // Cleared on every pass, so the search field is empty on return and
                            // shows the placeholder once it is unfocused. The results stay in
                            // searchEntries until the next search.
                            searchString = string.Empty;

                            //Select the activity from the objects within the search list only
                            if (searchEntries.Count == 0)
                            {
                                // Shown when no test matched, including when no option was
                                // checked.
                                GUI.Box(new Rect(Screen.width * 0.25f, Screen.height * 0.50f, Screen.width * 0.5f, Screen.height * 0.05f),"No results found.");

                                if (GUI.Button(middleButtonRect, "Back", "RedButton"))
                                {
                                    scrollPositionActivity = new Vector2(0, 0);
                                    // Returns to the search screen with its options unchanged.
                                    editorInternalState = EditorInternalState.search;
                                }
                            }
                            else
                            {
                                if (GUI.Button(middleButtonRect, "Back", "RedButton"))
                                {
                                    scrollPositionActivity = new Vector2(0, 0);
                                    editorInternalState = EditorInternalState.search;
                                }

                                // The count drives the content height of 32.8% of the screen
                                // height per result.
                                int foundActivities = searchEntries.Count;

                                scrollPositionActivity = GUI.BeginScrollView(new Rect(0, Screen.height * 0.15f, Screen.width, Screen.height - (Screen.height * 0.15f)),
                                    scrollPositionActivity,
                                    new Rect(0, 0f, Screen.width * 0.9f, (Screen.height * 0.328f) * foundActivities));


                                // pos_Y is the top of the current entry; it grows by the measured
                                // text heights plus fixed gaps.
                                float pos_Y = Screen.height * 0.05f;

                                //Select option
                                foreach (Activity entry in searchEntries)
                                {

                                    //Move to activity editor button
                                    if (GUI.Button(new Rect(Screen.width * 0.05f, pos_Y + Screen.height * 0.275f, Screen.width * 0.1f, Screen.height * 0.05f), "Go to activity", "RedButton"))
                                    {
                                        // resultFromSearch stays true, so Back on the activity
                                        // pages returns to these results.
                                        selectedActivity = entry;
                                        editorInternalState = EditorInternalState.editActivity;
                                    }

                                    // The id is drawn at the entry's top, and the "Go to activity"
                                    // button sits 27.5% of the height below that same top.
                                    GUI.Label(new Rect(Screen.width * 0.05f, pos_Y, Screen.width * 0.9f, Screen.height * 0.05f), entry.id);
                                    pos_Y += (Screen.height * 0.025f);
                                    // Each entry's height is measured with textStyle_Head and
                                    // textStyle, fetched in the width check at the top of OnGUI,
                                    // so a long activity text pushes the next entry down.
                                    pos_Y += textStyle_Head.CalcHeight(new GUIContent(entry.id), Screen.width * 0.87f);

                                    GUI.Label(new Rect(Screen.width * 0.05f, pos_Y, Screen.width * .9f, Screen.height * 0.2f), entry.activityText);
                                    pos_Y += textStyle.CalcHeight(new GUIContent(entry.activityText), Screen.width * 0.87f);
                                    // A fixed gap of 25% of the height between entries.
                                    pos_Y += (Screen.height * 0.25f);
                                }

                                GUI.EndScrollView();
                            }
                        }
                        break;
                    #endregion
                }
                break;
            case (InternalState.save):
                break;
        }

        // Drawn on every screen after the switch. Application.Quit has no effect when running
        // inside the Unity editor.
        if(GUI.Button(new Rect(Screen.width * 0.95f, Screen.height * 0.025f, Screen.width * 0.04f, Screen.height * 0.055f), "X", "RedButton"))
        {
            Application.Quit();
        }

        // The popup is drawn after everything else so it lies on top of the screen it was opened
        // from.
        if (matrixVerification)
        {
            RunSaveFunction();
        }
    }

    void DoWindow(int windowID)
    {
    }

    private void AddActivity()
    {
        Activity newActivity = new Activity();
        newActivity.highLevel = new Level();
        newActivity.highLevel.repetitions = string.Empty;
        newActivity.highLevel.restTimeInSeconds = string.Empty;
        newActivity.highLevel.timeInSeconds = string.Empty;
        newActivity.highLevel.totalRepetitions = string.Empty;

        newActivity.lowLevel = new Level();
        newActivity.lowLevel.repetitions = string.Empty;
        newActivity.lowLevel.restTimeInSeconds = string.Empty;
        newActivity.lowLevel.timeInSeconds = string.Empty;
        newActivity.lowLevel.totalRepetitions = string.Empty;

        newActivity.movementTag = string.Empty;

        newActivity.limbs = new Limbs();

        newActivity.sceneObjects = new SceneObjects();

        newActivity.id = string.Empty;
        newActivity.activityText = "Activity text...";
        newActivity.aimText = "Aim Text...";
        newActivity.directionFocus = string.Empty; 
        newActivity.gradingDynamic = 0;
        newActivity.gradingFocus = 0;
        newActivity.gradingStability = 0;
        newActivity.level = 0;
        newActivity.stimulusDynamic = string.Empty;
        newActivity.stimulusFocus = string.Empty;
        newActivity.stimulusStability = string.Empty;
        newActivity.brainSkillsTargeted = string.Empty;
    }

    /// <summary>
    /// Replaces activityMatrix with a fresh matrix. A new Activitymatrix has every list field null,
    /// so each check below takes its branch, giving empty lists, the name New_Matrix and the
    /// version 1.0. SaveData would write that as New_Matrix_V1.0.sam.txt.
    /// </summary>
    public void AddActivityMatrix()
    {
        //Activity Matrix info
        activityMatrix = new Activitymatrix();
        if (activityMatrix.stimuliTypesListDynamic == null)
        {
            activityMatrix.stimuliTypesListDynamic = new List<string>();
        }
        if (activityMatrix.stimuliTypesListFocus == null)
        {
            activityMatrix.stimuliTypesListFocus = new List<string>();
        }
        if (activityMatrix.stimuliTypesListStability == null)
        {
            activityMatrix.stimuliTypesListStability = new List<string>();
        }

        if (activityMatrix.stimuliGradingListDynamic == null)
        {
            activityMatrix.stimuliGradingListDynamic = new List<int>();
        }
        if (activityMatrix.stimuliGradingListFocus == null)
        {
            activityMatrix.stimuliGradingListFocus = new List<int>();
        }
        if (activityMatrix.stimuliGradingListStability == null)
        {
            activityMatrix.stimuliGradingListStability = new List<int>();
        }

        if (activityMatrix.stimuliDirectionList == null)    
        {
            activityMatrix.stimuliDirectionList = new List<string>();
        }

        if (activityMatrix.levelList == null)
        {
            activityMatrix.levelList = new List<int>();
        }

        if (activityMatrix.animComponentsList == null)
        {
            activityMatrix.animComponentsList = new List<string>();
        }

        if (activityMatrix.matrixName == null)
        {
            activityMatrix.matrixName = "New_Matrix";
        }

        if (activityMatrix.versionNumber == null)
        {
            activityMatrix.versionNumber = "1.0";
        }
    }


    /// <summary>
    /// Display the current stimulation types with ability to add, delete or modify.
    /// </summary>
    /// <param name="stimuliTypesList">A list of stimulation types (in string form)</param>
    void DisplayStimulationTypes(List<string> stimuliTypesList)
    {

        // offsetY is the y position of each field inside the scroll view, stepping 10% of the
        // height per entry.
        float offsetY = 0;

        GUI.Box(new Rect(Screen.width * 0.01f, Screen.height * 0.1f, Screen.width * 0.3f, Screen.height * 0.8f), "Stimulation Types");
        // The scroll view appears only when the list has entries; the add button is always shown,
        // so an empty list is started from the button.
        if (stimuliTypesList.Count > 0)
        {
            // All three categories share scrollPositionStimuliTypes, so the scroll offset carries
            // over between them.
            scrollPositionStimuliTypes = GUI.BeginScrollView(new Rect(Screen.width * 0.05f, Screen.height * 0.15f, Screen.width * 0.25f, Screen.height * 0.7f), scrollPositionStimuliTypes, new Rect(0, 0f, Screen.width * 0f, Screen.height * 0.1f * (float)stimuliTypesList.Count));

            for (int i = 0; i < stimuliTypesList.Count; i++)
            {
                // The list passed in belongs to activityMatrix, so each typed change is written
                // into the matrix right away. Activities that already picked the old name keep it.
                stimuliTypesList[i] = GUI.TextField(new Rect(Screen.width * 0.01f, offsetY, Screen.width * 0.2f, Screen.height * 0.05f), stimuliTypesList[i]);
                offsetY += Screen.height * 0.1f;
            }

            GUI.EndScrollView();
        }

        // Every click adds another "newStimulusType" entry, so repeated clicks create identical
        // names, which appear as identical buttons on the stimuli page.
        if (GUI.Button(new Rect(Screen.width * 0.01f, Screen.height * 0.91f, Screen.width * 0.3f, Screen.height * 0.08f), "Add new Stimulus Type", "RedButton"))
        {
            string newType = "newStimulusType";
            stimuliTypesList.Add(newType);
        }
    }

    /// <summary>
    /// Edits the grading list passed in, in place, and has the same layout as
    /// DisplayStimulationTypes, shifted to the middle column.
    /// </summary>
    void DisplayStimulationGrading(List<int> stimuliGradingList)
    {
        float offsetG = 0;

        GUI.Box(new Rect(Screen.width * 0.35f, Screen.height * 0.1f, Screen.width * 0.3f, Screen.height * 0.8f), "Stimulation Grading");
        if (stimuliGradingList.Count > 0)
        {
            scrollPositionStimuliGradingCategories = GUI.BeginScrollView(new Rect(Screen.width * 0.4f, Screen.height * 0.15f, Screen.width * 0.24f, Screen.height * 0.7f), scrollPositionStimuliGradingCategories, new Rect(Screen.width * 0.3f, 0f, Screen.width * 0f, Screen.height * 0.1f * (float)stimuliGradingList.Count));

            for (int i = 0; i < stimuliGradingList.Count; i++)
            {
                // Each value is shown as text and parsed back every pass. TryParse yields 0 on
                // failure, so "x" or a cleared field stores 0.
                string text = GUI.TextField(new Rect(Screen.width * 0.38f, offsetG, Screen.width * 0.05f, Screen.height * 0.05f), stimuliGradingList[i].ToString());

                int temp = 0;
                int.TryParse(text, out temp);
                stimuliGradingList[i] = temp;
                offsetG += Screen.height * 0.1f;
            }

            GUI.EndScrollView();
        }

        if (GUI.Button(new Rect(Screen.width * 0.35f, Screen.height * 0.91f, Screen.width * 0.3f, Screen.height * 0.08f), "Add new Stimulus Grading", "RedButton"))
        {
            // New gradings start at 0; duplicates are allowed.
            stimuliGradingList.Add(0);
        }
    }

    /// <summary>
    /// Unlike the two helpers above, this one always edits activityMatrix.stimuliDirectionList,
    /// which is shared by the matrix rather than belonging to a category.
    /// </summary>
    void DisplayStimulationDirection()
    {
        float offsetD = 0;

        GUI.Box(new Rect(Screen.width * 0.69f, Screen.height * 0.1f, Screen.width * 0.3f, Screen.height * 0.8f), "Stimulation Direction");
        if (activityMatrix.stimuliDirectionList.Count > 0)
        {
            scrollPositionStimuliDirection = GUI.BeginScrollView(new Rect(Screen.width * 0.74f, Screen.height * 0.15f, Screen.width * 0.24f, Screen.height * 0.7f), scrollPositionStimuliDirection, new Rect(Screen.width * 0.73f, 0f, Screen.width * 0f, Screen.height * 0.1f * (float)activityMatrix.stimuliDirectionList.Count));

            for (int i = 0; i < activityMatrix.stimuliDirectionList.Count; i++)
            {
                activityMatrix.stimuliDirectionList[i] = GUI.TextField(new Rect(Screen.width * 0.73f, offsetD, Screen.width * 0.2f, Screen.height * 0.05f), activityMatrix.stimuliDirectionList[i]);
                offsetD += Screen.height * 0.1f;
            }

            GUI.EndScrollView();
        }

        if (GUI.Button(new Rect(Screen.width * 0.69f, Screen.height * 0.91f, Screen.width * 0.3f, Screen.height * 0.08f), "Add new Stimulus Direction", "RedButton"))
        {
            string newType = "newStimulusDirection";
            // Each click adds another entry with the same placeholder name.
            activityMatrix.stimuliDirectionList.Add(newType);
        }
    }

    /// <summary>
    /// Writes the JSON to a file named from matrixName and versionNumber: name Core with version
    /// 2.1 gives Core_V2.1.sam.txt. A file of that name is overwritten. WriteLine adds a line break
    /// after the JSON. The flag set afterwards starts Update's 1.5-second timer that turns the
    /// label back to Save.
    /// </summary>
    public void SaveData(string saveData)
    {
        Debug.Log("Saving activitymatrix data...");
        StreamWriter writer;
        // The file that was loaded is not used for the name, so a changed name or version leaves
        // the old file in place and writes a second one.
        writer = new StreamWriter(Application.dataPath + "/Activity Matrix Files/" + activityMatrix.matrixName + "_V" + activityMatrix.versionNumber + ".sam.txt" );
        writer.WriteLine(saveData); //always save in the standard activitymatrix file
        writer.Close();

        saveButtonPressed = true;
        saveButtonText = "Saved!";

        Debug.Log("Saved to: " + Application.dataPath + "/Activity Matrix Files/" + activityMatrix.matrixName + "_V" + activityMatrix.versionNumber + ".sam.txt");
    }

    /// <summary>
    /// A path with no file behind it is ignored, so deleting a matrix whose file is already gone
    /// changes nothing on disk.
    /// </summary>
    public void DeleteData(string filePath)
    {
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    /// <summary>
    /// Draws the validator popup. VerifyMatrix builds a fresh output list on each call, so the
    /// report always shows the matrix as it stands and nothing is cached between passes.
    /// </summary>
    public void RunSaveFunction()
    {
        // Clearing guiEnabled greys out the screen behind from the next pass on, through the
        // assignment at the top of OnGUI. GUI.enabled is forced on here so the popup's own buttons
        // still respond.
        guiEnabled = false;
        GUI.enabled = true;

        List<string> output = new List<string>();
        VerifyMatrix(output);

        // A full-screen empty box drawn behind the popup.
        GUI.Box(new Rect(screenSize.width * 0,
                        screenSize.height * 0,
                        screenSize.width * 1.0f,
                        screenSize.height * 1.0f), string.Empty);

        // The popup panel takes 60% of the width and 80% of the height, starting 20% in from the
        // left and 10% down from the top.
        Rect placementOfTextBox = new Rect(screenSize.width * 0.2f,
                        screenSize.height * 0.1f,
                        screenSize.width * 0.6f,
                        screenSize.height * 0.8f);

        // Positions inside the group are relative to the panel's top-left corner.
        GUI.BeginGroup(placementOfTextBox);

        GUI.Box(new Rect(placementOfTextBox.width * 0,
                        placementOfTextBox.height * 0,
                        placementOfTextBox.width * 1,
                        placementOfTextBox.height * 1), string.Empty, "PopUpText2");

        GUI.Box(new Rect(placementOfTextBox.width * 0,
                        placementOfTextBox.height * 0,
                        placementOfTextBox.width * 1,
                        placementOfTextBox.height * 0.1f), "JSON VALIDATOR");

        GUI.Box(new Rect(placementOfTextBox.width * 0,
                        placementOfTextBox.height * 0.2f,
                        placementOfTextBox.width * 0.4f,
                        placementOfTextBox.height * 0.05f), "Information Window");

        // Its label is saveButtonText, so after a save it reads "Saved!" until Update's timer runs
        // out.
        if (GUI.Button(new Rect(placementOfTextBox.width * 0.8f,
             placementOfTextBox.height * 0.2f,
             placementOfTextBox.width * 0.2f,
             placementOfTextBox.height * 0.05f), saveButtonText, "RedButton"))
        {

            // filePath is set aside and nulled so the FileInfo is not written into the JSON, then
            // restored so the delete path still has a file to remove.
            FileInfo tempPath = activityMatrix.filePath;
            activityMatrix.filePath = null;
            string result = JsonMapper.ToJson(activityMatrix);
            // The matrix is written whatever the report contains; errors listed by VerifyMatrix do
            // not block saving.
            SaveData(result);

            activityMatrix.filePath = tempPath;   

            Debug.Log(result);
            fileSavedTo = string.Empty;
            // Both flags are flipped back, guiEnabled to true and matrixVerification to false, so
            // the popup closes from the next pass. fileSavedTo and anyErrorsCollected are cleared
            // for the next time the popup opens.
            guiEnabled = !guiEnabled;
            anyErrorsCollected = false;
            matrixVerification = !matrixVerification;
        }

        // Closes the popup the same way as Save, but writes nothing.
        if (GUI.Button(new Rect(placementOfTextBox.width * 0.6f,
             placementOfTextBox.height * 0.2f,
             placementOfTextBox.width * 0.2f,
             placementOfTextBox.height * 0.05f), "Back", "RedButton"))
        {
            fileSavedTo = string.Empty;
            guiEnabled = !guiEnabled;
            anyErrorsCollected = false;
            matrixVerification = !matrixVerification;
        }


        // The report file option exists only on non-mobile builds.
        if (!BuildID.IsMobileBuild())
        {
            if (GUI.Button(new Rect(placementOfTextBox.width * 0.1f,
            placementOfTextBox.height * 0.925f,
            placementOfTextBox.width * 0.35f,
            placementOfTextBox.height * 0.05f), "Save Report as Text File", "BlueButton"))
            {
                string report = string.Empty;

                // The entries are joined as they are; each already ends with a blank line from
                // VerifyMatrix.
                for (int i = 0; i < output.Count; ++i)
                {
                    report += output[i];
                }

                // The name uses day.month.year and hour.minute.second with a 12-hour hour, and no
                // AM or PM marker.
                string time = DateTime.Now.ToString("hh.mm.ss");
                string date = DateTime.Now.ToString("dd.MM.yyyy");

                if (!Directory.Exists(Application.dataPath + "/Activity Matrix Reports/"))
                {
                    Directory.CreateDirectory(Application.dataPath + "/Activity Matrix Reports/");
                }
                // The folder is created on first use. A file with the same name is overwritten.
                File.WriteAllText(Application.dataPath + "/Activity Matrix Reports/ActivityReport-" + date + "-" +time + ".txt", report);

                // The file name is shown below the popup until it is closed.
                fileSavedTo = "ActivityReport-" + date + "-" + time + ".txt";

            }
        }

        // The content height is myOffset, which the loop below recomputes after the view begins.
        // Each pass therefore scrolls with the height measured on the previous pass.
        validatorScrollPos = GUI.BeginScrollView(new Rect(placementOfTextBox.width * 0.1f,
                        placementOfTextBox.height * 0.3f,
                        placementOfTextBox.width * 0.8f,
                        placementOfTextBox.height * 0.6f), validatorScrollPos, new Rect(placementOfTextBox.width * 0
                        , placementOfTextBox.height * 0
                        , placementOfTextBox.width * 0.8f
                        , myOffset));
        // The offset starts again from the top on each pass.
        myOffset = Screen.height * 0;
        for (int i = 0; i < output.Count; ++i)
        {
            GUI.Box(new Rect(placementOfTextBox.width * 0
                        , myOffset
                        , placementOfTextBox.width * 0.8f
                        , placementOfTextBox.height * 2), output[i] + "\n", "PopUpText3");

            // Each entry is drawn in a box twice the panel height, and the next one starts after
            // the measured wrapped height of this one at 80% of the panel width.
            myOffset += GUI.skin.GetStyle("PopUpText3").CalcHeight(new GUIContent(output[i] + "\n"), placementOfTextBox.width * 0.8f) * 1;

            // Any entry at all marks the report as non-empty for this popup session.
            anyErrorsCollected = true;
        }

        // With nothing collected, a single line says the check found nothing.
        if (!anyErrorsCollected)
        {
            GUI.Box(new Rect(placementOfTextBox.width * 0
                        , myOffset
                        , placementOfTextBox.width * 0.8f
                        , placementOfTextBox.height * 2), "No Errors to Report", "PopUpText3");
        }

        GUI.EndScrollView();


        GUI.EndGroup();

        // Drawn after the group ends, so these coordinates are screen positions that reuse the
        // panel's sizes.
        GUI.Label(new Rect(placementOfTextBox.width * 0.875f,
                        placementOfTextBox.height * 1.05f,
                        placementOfTextBox.width * 0.35f,
                        placementOfTextBox.height * 0.1f),fileSavedTo, "PopUpText")  ;

        
        // Restores the enabled state for anything drawn after the popup.
        GUI.enabled = guiEnabled;

    }

    

    /// <summary>
    /// Checks each activity and adds one text block to output for every activity with at least one
    /// problem. It reads highLevel, medLevel and lowLevel without null checks; the load path fills
    /// in missing Level objects and fields, so matrices opened from the load screen meet that need.
    /// </summary>
    public void VerifyMatrix(List<string> output)
    {
        for (int i = 0; i < activityMatrix.activities.Count; ++i)
        {
            bool breach = false;
            string compiledError = string.Empty;
            // A null id is reported, while an empty id passes this check.
            if (activityMatrix.activities[i].id != null)
            {
                compiledError = activityMatrix.activities[i].id + " warnings: \n";
            }
            else
            {
                // This message has no line break, so the next message follows it on the same line.
                compiledError = "Activity ID missing!";
                breach = true;
            }

            // The markup checks run only when there is activity text; missing text gives a single
            // message instead.
            if (!string.IsNullOrEmpty(activityMatrix.activities[i].activityText))
            {
                // Contains is an ordinal, case-sensitive test, so "<Group>" does not count as
                // "<group>".
                if (!activityMatrix.activities[i].activityText.Contains("<group>"))
                {
                    compiledError += "No Group markup Found <group>\n";
                    breach = true;
                }

                if (!activityMatrix.activities[i].activityText.Contains("<totreps>"))
                {
                    compiledError += "No Total Reps markup found <totreps>\n";
                    breach = true;
                }

                // The tier values and the tag must agree. If the text has <rest>, all three rest
                // times are needed. If it has no <rest>, any filled rest time is an error. For
                // example, text without <rest> and a Low rest of "30" gives "No Rest Time markup
                // found <rest>".
                if (activityMatrix.activities[i].activityText.Contains("<rest>"))
                {
                    if (string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.restTimeInSeconds))
                    {
                        compiledError += "No High Rest Time added (Check High Rest box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.restTimeInSeconds))
                    {
                        compiledError += "No Medium Rest Time added (Check Medium Rest box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.restTimeInSeconds))
                    {
                        compiledError += "No Low Rest Time added (Check Low Rest box)\n";
                        breach = true;
                    }
                }
                else if (!string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.restTimeInSeconds)
                    || !string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.restTimeInSeconds)
                    || !string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.restTimeInSeconds))
                {
                    compiledError += "No Rest Time markup found <rest>\n";
                    breach = true;
                }

                // The same pairing rule for <time> and the three timeInSeconds values.
                if (activityMatrix.activities[i].activityText.Contains("<time>"))
                {
                    if (string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.timeInSeconds))
                    {
                        compiledError += "No High Time added (Check High Time box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.timeInSeconds))
                    {
                        compiledError += "No Time added (Check Medium Time box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.timeInSeconds))
                    {
                        compiledError += "No Time added (Check Low Time box)\n";
                        breach = true;
                    }
                }
                else if (!string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.timeInSeconds)
                    || !string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.timeInSeconds)
                    || !string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.timeInSeconds))
                {
                    compiledError += "No Time markup found <time>\n";
                    breach = true;
                }

                // The same pairing rule for <reps> and the three repetitions values.
                if (activityMatrix.activities[i].activityText.Contains("<reps>"))
                {
                    if (string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.repetitions))
                    {
                        compiledError += "No High Reps added (Check High Reps box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.repetitions))
                    {
                        compiledError += "No Medium Reps added (Check Medium Reps box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.repetitions))
                    {
                        compiledError += "No Low Reps added (Check Low Reps box)\n";
                        breach = true;
                    }
                }
                else if (!string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.repetitions)
                   || !string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.repetitions)
                   || !string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.repetitions))
                {
                    compiledError += "No Reps markup found <reps>\n";
                    breach = true;
                }

                // The same pairing rule for <repsec> and the three repSeconds values.
                if (activityMatrix.activities[i].activityText.Contains("<repsec>"))
                {
                    if (string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.repSeconds))
                    {
                        compiledError += "No High RepSec added (Check High RepSec box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.repSeconds))
                    {
                        compiledError += "No Medium RepSec added (Check Medium RepSec box)\n";
                        breach = true;
                    }

                    if (string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.repSeconds))
                    {
                        compiledError += "No Low RepSec added (Check Low RepSec box)\n";
                        breach = true;
                    }
                }
                else if (!string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.repSeconds)
                   || !string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.repSeconds)
                   || !string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.repSeconds))
                {
                    compiledError += "No RepSec markup found <repsec>\n";
                    breach = true;
                }
            }
            else
            {
                // Without activity text none of the markup checks run, so tier and tag mismatches
                // are not reported for this activity.
                compiledError += "Activity Text Missing\n";
                breach = true;
            }

            // The null test is already covered by IsNullOrEmpty, so null and empty give the same
            // message.
            if (activityMatrix.activities[i].brainSkillsTargeted == null || string.IsNullOrEmpty(activityMatrix.activities[i].brainSkillsTargeted))
            {
                compiledError += "Brain Skill Text Missing\n";
                breach = true;
            }

            // Each tier must have a time or a repetition count. For example, High with
            // timeInSeconds "60" and no repetitions passes.
            if (string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.timeInSeconds)
                && string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.repetitions))
            {
                compiledError += "No High Time or Repetitions added\n";
                breach = true;
            }

            if (string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.timeInSeconds)
                && string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.repetitions))
            {
                compiledError += "No Medium Time or Repetitions added\n";
                breach = true;
            }

            if (string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.timeInSeconds)
                && string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.repetitions))
            {
                compiledError += "No Low Time or Repetitions added\n";
                breach = true;
            }

            // Total repetitions are needed on every tier whatever the markup, so a purely timed
            // activity still needs all three.
            if (string.IsNullOrEmpty(activityMatrix.activities[i].highLevel.totalRepetitions))
            {
                compiledError += "No High Total Repetitions added\n";
                breach = true;
            }

            if (string.IsNullOrEmpty(activityMatrix.activities[i].medLevel.totalRepetitions))
            {
                compiledError += "No Medium Total Repetitions added\n";
                breach = true;
            }

            if (string.IsNullOrEmpty(activityMatrix.activities[i].lowLevel.totalRepetitions))
            {
                compiledError += "No Low Total Repetitions added\n";
                breach = true;
            }

            // Only activities with a problem are reported, each block ending in a blank line. For
            // example, id "D3" missing only the Low total gives "D3 warnings:", then "No Low Total
            // Repetitions added", then a blank line.
            if (breach)
            {
                output.Add(compiledError + "\n");
            }
        }
    }

}
