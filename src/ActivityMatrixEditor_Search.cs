/*
 * Filters the editor's activities with a small line-based query language and shows the matches in
 * reusable result rows. QuerySearch splits the text into lines and parses each one into a subject
 * word, a comparison word and an optional quoted value. It checks the shape of each line and, only
 * if every line passes, hands the list to ProcessQueries. ProcessQueries tests every activity
 * against every line, collects the IDs that fail any line, and fills the rows created in Start
 * with the rest through AddSearchResult. QuerySearch catches any exception from either phase and
 * shows it in the editor's error popup, using line_index to name the line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ES3Types;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Start looks up ActivityMatrixEditor with GetComponent, so this component must sit on the same
/// GameObject. It reads the editor's query field and activity list and calls the editor's dropdown
/// and popup methods.
/// </summary>
public class ActivityMatrixEditor_Search : MonoBehaviour
{
    /// <summary>
    /// Set in Start and used by Update on every frame, by every search and by the click handler of
    /// each result row.
    /// </summary>
    private ActivityMatrixEditor editor;
    
    /// <summary>
    /// Parent of the pooled result rows. AddSearchResult expects any inactive child it picks to
    /// have CodeID, ExerciseText and OpenExerciseButton children. ClearSearch and ProcessQueries
    /// hide every child.
    /// </summary>
    public Transform queryOutput;
    /// <summary>
    /// Shown at the start of QuerySearch and hidden again either at the end of ProcessQueries or in
    /// QuerySearch's catch block.
    /// </summary>
    public Transform loadingPopup;
    /// <summary>
    /// Shown by EnableHelpPopup and hidden by DismissHelpPopup.
    /// </summary>
    public Transform helpPopup;
    /// <summary>
    /// Results scrollbar, set to 1 after each completed search and after ClearSearch.
    /// </summary>
    public Scrollbar verticalScrollbar;
    /// <summary>
    /// Help scrollbar, set to 1 whenever the help popup is dismissed, so it reopens at that
    /// position.
    /// </summary>
    public Scrollbar helpVerticalScrollbar;
    /// <summary>
    /// Update makes this interactable only while the editor's query field holds at least one
    /// character.
    /// </summary>
    public Button searchButton;

    /// <summary>
    /// False while lines are being parsed and set to true just before ProcessQueries runs. The
    /// catch in QuerySearch uses it to label the failure as a parse error or a run error.
    /// </summary>
    private bool doneParsing;
    /// <summary>
    /// Zero-based index of the query line being handled. During parsing it advances with the loop
    /// over text lines. During processing it is reset for each activity and counts query lines,
    /// which are in the same order as the text lines. After a failure in either phase, line_index +
    /// 1 is the one-based line number shown to the user.
    /// </summary>
    private int line_index;

    /// <summary>
    /// Maps each comparison to the subjects it pairs with. The equality pair covers every subject
    /// except POSTER_DATA and the four free-text fields. The four ordering comparisons cover LEVEL,
    /// BEAN_BAGS and the fifteen low, medium and high rep and time fields. EXISTS and
    /// DOES_NOT_EXIST take only POSTER_DATA. The contain pair takes ID and the four text fields.
    /// These are the same pairings that ProcessQueries has branches for.
    /// </summary>
    public Dictionary<QueryComparison, List<QuerySubject>> availableComparisons = new Dictionary<QueryComparison, List<QuerySubject>>()
    {
        {
            QueryComparison.EQUALS, new List<QuerySubject>()
            {
                QuerySubject.ID,
                QuerySubject.LEVEL,
                QuerySubject.ARMS,
                QuerySubject.LEGS,
                QuerySubject.TRUNK,
                QuerySubject.HEAD,
                QuerySubject.EYES_CLOSED,
                QuerySubject.SITTING,
                QuerySubject.TABLE,
                QuerySubject.CHAIR,
                QuerySubject.CUP,
                QuerySubject.PEN,
                QuerySubject.BEAN_BAGS,
                QuerySubject.GYM_BALL,
                QuerySubject.WOBBLEBOARD,

                QuerySubject.LOW_REPS,
                QuerySubject.MEDIUM_REPS,
                QuerySubject.HIGH_REPS,

                QuerySubject.LOW_TIME,
                QuerySubject.MEDIUM_TIME,
                QuerySubject.HIGH_TIME,

                QuerySubject.LOW_REST_TIME,
                QuerySubject.MEDIUM_REST_TIME,
                QuerySubject.HIGH_REST_TIME,

                QuerySubject.LOW_REP_SECS,
                QuerySubject.MEDIUM_REP_SECS,
                QuerySubject.HIGH_REP_SECS,

                QuerySubject.LOW_TOTAL_REPS,
                QuerySubject.MEDIUM_TOTAL_REPS,
                QuerySubject.HIGH_TOTAL_REPS,
            }
        },
        {
            QueryComparison.DOES_NOT_EQUAL, new List<QuerySubject>()
            {
                QuerySubject.ID,
                QuerySubject.LEVEL,
                QuerySubject.ARMS,
                QuerySubject.LEGS,
                QuerySubject.TRUNK,
                QuerySubject.HEAD,
                QuerySubject.EYES_CLOSED,
                QuerySubject.SITTING,
                QuerySubject.TABLE,
                QuerySubject.CHAIR,
                QuerySubject.CUP,
                QuerySubject.PEN,
                QuerySubject.BEAN_BAGS,
                QuerySubject.GYM_BALL,
                QuerySubject.WOBBLEBOARD,

                QuerySubject.LOW_REPS,
                QuerySubject.MEDIUM_REPS,
                QuerySubject.HIGH_REPS,

                QuerySubject.LOW_TIME,
                QuerySubject.MEDIUM_TIME,
                QuerySubject.HIGH_TIME,

                QuerySubject.LOW_REST_TIME,
                QuerySubject.MEDIUM_REST_TIME,
                QuerySubject.HIGH_REST_TIME,

                QuerySubject.LOW_REP_SECS,
                QuerySubject.MEDIUM_REP_SECS,
                QuerySubject.HIGH_REP_SECS,

                QuerySubject.LOW_TOTAL_REPS,
                QuerySubject.MEDIUM_TOTAL_REPS,
                QuerySubject.HIGH_TOTAL_REPS,
            }
        },
        {
            QueryComparison.LESS_THAN, new List<QuerySubject>()
            {
                QuerySubject.LEVEL,
                QuerySubject.BEAN_BAGS,

                QuerySubject.LOW_REPS,
                QuerySubject.MEDIUM_REPS,
                QuerySubject.HIGH_REPS,

                QuerySubject.LOW_TIME,
                QuerySubject.MEDIUM_TIME,
                QuerySubject.HIGH_TIME,

                QuerySubject.LOW_REST_TIME,
                QuerySubject.MEDIUM_REST_TIME,
                QuerySubject.HIGH_REST_TIME,

                QuerySubject.LOW_REP_SECS,
                QuerySubject.MEDIUM_REP_SECS,
                QuerySubject.HIGH_REP_SECS,

                QuerySubject.LOW_TOTAL_REPS,
                QuerySubject.MEDIUM_TOTAL_REPS,
                QuerySubject.HIGH_TOTAL_REPS,
            }
        },
        {
            QueryComparison.LESS_THAN_OR_EQUAL, new List<QuerySubject>()
            {
                QuerySubject.LEVEL,
                QuerySubject.BEAN_BAGS,

                QuerySubject.LOW_REPS,
                QuerySubject.MEDIUM_REPS,
                QuerySubject.HIGH_REPS,

                QuerySubject.LOW_TIME,
                QuerySubject.MEDIUM_TIME,
                QuerySubject.HIGH_TIME,

                QuerySubject.LOW_REST_TIME,
                QuerySubject.MEDIUM_REST_TIME,
                QuerySubject.HIGH_REST_TIME,

                QuerySubject.LOW_REP_SECS,
                QuerySubject.MEDIUM_REP_SECS,
                QuerySubject.HIGH_REP_SECS,

                QuerySubject.LOW_TOTAL_REPS,
                QuerySubject.MEDIUM_TOTAL_REPS,
                QuerySubject.HIGH_TOTAL_REPS,
            }
        },
        {
            QueryComparison.MORE_THAN, new List<QuerySubject>()
            {
                QuerySubject.LEVEL,
                QuerySubject.BEAN_BAGS,

                QuerySubject.LOW_REPS,
                QuerySubject.MEDIUM_REPS,
                QuerySubject.HIGH_REPS,

                QuerySubject.LOW_TIME,
                QuerySubject.MEDIUM_TIME,
                QuerySubject.HIGH_TIME,

                QuerySubject.LOW_REST_TIME,
                QuerySubject.MEDIUM_REST_TIME,
                QuerySubject.HIGH_REST_TIME,

                QuerySubject.LOW_REP_SECS,
                QuerySubject.MEDIUM_REP_SECS,
                QuerySubject.HIGH_REP_SECS,

                QuerySubject.LOW_TOTAL_REPS,
                QuerySubject.MEDIUM_TOTAL_REPS,
                QuerySubject.HIGH_TOTAL_REPS,
            }
        },
        {
            QueryComparison.MORE_THAN_OR_EQUAL, new List<QuerySubject>()
            {
                QuerySubject.LEVEL,
                QuerySubject.BEAN_BAGS,

                QuerySubject.LOW_REPS,
                QuerySubject.MEDIUM_REPS,
                QuerySubject.HIGH_REPS,

                QuerySubject.LOW_TIME,
                QuerySubject.MEDIUM_TIME,
                QuerySubject.HIGH_TIME,

                QuerySubject.LOW_REST_TIME,
                QuerySubject.MEDIUM_REST_TIME,
                QuerySubject.HIGH_REST_TIME,

                QuerySubject.LOW_REP_SECS,
                QuerySubject.MEDIUM_REP_SECS,
                QuerySubject.HIGH_REP_SECS,

                QuerySubject.LOW_TOTAL_REPS,
                QuerySubject.MEDIUM_TOTAL_REPS,
                QuerySubject.HIGH_TOTAL_REPS,
            }
        },

        {
            QueryComparison.EXISTS, new List<QuerySubject>()
            {
                QuerySubject.POSTER_DATA,
            }
        },
        {
            QueryComparison.DOES_NOT_EXIST, new List<QuerySubject>()
            {
                QuerySubject.POSTER_DATA,
            }
        },

        {
            QueryComparison.CONTAINS, new List<QuerySubject>()
            {
                QuerySubject.ID,
                QuerySubject.NOTES,
                QuerySubject.ACTIVITY_TEXT,
                QuerySubject.BRAIN_SKILLS_TARGETED,
                QuerySubject.MOVEMENT_TAG,
            }
        },
        {
            QueryComparison.DOES_NOT_CONTAIN, new List<QuerySubject>()
            {
                QuerySubject.ID,
                QuerySubject.NOTES,
                QuerySubject.ACTIVITY_TEXT,
                QuerySubject.BRAIN_SKILLS_TARGETED,
                QuerySubject.MOVEMENT_TAG,
            }
        }
    };

    /// <summary>
    /// QuerySearch turns the first word of a line into this enum with Enum.Parse, which is
    /// case-sensitive here, so lines must use these exact upper-case names. Enum.Parse also accepts
    /// a word made of digits as the member with that underlying number, so reordering members
    /// changes what such a word selects. In ProcessQueries, the LOW_, MEDIUM_ and HIGH_ groups read
    /// the activity's lowLevel, medLevel or highLevel values.
    /// </summary>
    public enum QuerySubject { POSTER_DATA, ID, LEVEL, ARMS, LEGS, TRUNK, HEAD, EYES_CLOSED, SITTING, TABLE, CHAIR, CUP, PEN, BEAN_BAGS, GYM_BALL, WOBBLEBOARD, LOW_REPS, LOW_TIME, LOW_REST_TIME, LOW_REP_SECS, LOW_TOTAL_REPS, MEDIUM_REPS, MEDIUM_TIME, MEDIUM_REST_TIME, MEDIUM_REP_SECS, MEDIUM_TOTAL_REPS, HIGH_REPS, HIGH_TIME, HIGH_REST_TIME, HIGH_REP_SECS, HIGH_TOTAL_REPS, NOTES, ACTIVITY_TEXT, BRAIN_SKILLS_TARGETED, MOVEMENT_TAG };
    /// <summary>
    /// Parsed from the second word of a line under the same Enum.Parse rules. EXISTS and
    /// DOES_NOT_EXIST are the only comparisons whose line must carry no quoted value.
    /// </summary>
    public enum QueryComparison { EQUALS, DOES_NOT_EQUAL, LESS_THAN, LESS_THAN_OR_EQUAL, MORE_THAN, MORE_THAN_OR_EQUAL, EXISTS, DOES_NOT_EXIST, CONTAINS, DOES_NOT_CONTAIN };

    /// <summary>
    /// One parsed query line: the subject and comparison words converted to enums, plus the text of
    /// its quoted values.
    /// </summary>
    public class Query
    {
        public QuerySubject subject;
        public QueryComparison comparison;
        /// <summary>
        /// Quoted values joined with commas, for example "a,b" for two values. It is null when the
        /// line had no quotes or only an empty pair. ProcessQueries splits it on commas and reads
        /// the first piece.
        /// </summary>
        public string parameters;
        /// <summary>
        /// Count of closed quote pairs on the line. An empty pair "" still counts as 1 even though
        /// parameters is then null.
        /// </summary>
        public int parameterCount;
        
        /// <summary>
        /// Stores the four values as given, without checking them against each other.
        /// </summary>
        public Query(QuerySubject _subject, QueryComparison _comparison, string _parameters, int _parameterCount)
        {
            subject           = _subject;
            comparison        = _comparison;
            parameters        = _parameters;
            parameterCount    = _parameterCount;
        }
    }

    /// <summary>
    /// Pairs an activity's code ID with its activity text, the two strings that each result row
    /// displays.
    /// </summary>
    public class SearchResult
    {
        public string codeID;
        public string activityText;
    }
    
    // Start is called before the first frame update
    void Start()
    {
        // Fetched once, so the editor component must already be on this GameObject when Start
        // runs.
        editor = GetComponent<ActivityMatrixEditor>();

        // Builds a fixed pool of 400 hidden rows up front. AddSearchResult reuses inactive rows
        // and never creates new ones, so one search can show at most as many matches as there are
        // inactive children under queryOutput.
        for (int i = 0; i < 400; i++)
        {
            // Loads the row prefab from the ActivityMatrix/QueryResult path in a Resources folder
            // and clones it.
            Transform result = Instantiate(Resources.Load<Transform>("ActivityMatrix/QueryResult"));
            result.SetParent(queryOutput);
            // SetParent with one argument keeps the world position, which changes the local
            // position and scale. Both are reset so the row sits at the parent's origin at unit
            // scale.
            result.localPosition = Vector3.zero;
            result.localScale = Vector3.one;
            // Starts hidden, which marks it as free for AddSearchResult.
            result.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so the button follows the field as the user types or clears it.
        searchButton.interactable = editor.queryField.text.Length != 0;
    }

    /// <summary>
    /// Entry point for a search. A line has the form SUBJECT COMPARISON "value", for example LEVEL
    /// MORE_THAN "2", and EXISTS or DOES_NOT_EXIST lines stop after the comparison. Every line is
    /// parsed and shape-checked before any activity is tested, so one bad line cancels the whole
    /// search. Any exception, from parsing or from ProcessQueries, reaches the catch, which fills
    /// the editor's error popup and hides the loading popup.
    /// </summary>
    public void QuerySearch(string queryText)
    {
        // Both are reset so that an error is labelled and located for this search, not a previous
        // one.
        doneParsing = false; 
        line_index = 0;
        // Stays visible until ProcessQueries finishes or the catch hides it.
        loadingPopup.gameObject.SetActive(true);

        try
        {
            // Filled in line order, which keeps line_index in ProcessQueries in step with the text
            // lines.
            List<Query> queriesToProcess = new List<Query>();

            // Split the QueryString by newlines into queries to perform
            queryText = queryText.Replace("\"", "~");
            // Double quotes were changed to '~' above, so the parser handles only one delimiter,
            // and a '~' the user types also opens or closes a value. An empty line, including one
            // left by a trailing newline, leaves the subject empty, so Enum.Parse throws and the
            // whole search reports a parse error.
            string[] queryStrings = queryText.Split('\n');
            // line_index advances together with i, so the catch can name the line being parsed
            // when it throws.
            for (int i = 0; i < queryStrings.Length; i++, line_index++)
            {
                string queryString = queryStrings[i];

                // Slots for the subject word, the comparison word and all quoted values. They
                // start as empty strings so characters can be appended with += and the shape check
                // can test for emptiness.
                List<string> queryTokens = new List<string>() { "", "", "" };
                // Slot that receives characters. Each space moves it from 0 to 1 and then to 2,
                // and it stays at 2 for the rest of the line.
                int currentParam = 0;

                // Parse through each character of the Query String individually to find keywords, parameters, etc.
                int curIndex = 0;
                // Number of quote pairs closed so far on this line.
                int paramCount = 0;
                // 1 while inside a quoted value, 0 outside one.
                int tildaCount = 0;
                while (curIndex < queryString.Length)
                {
                    // Each space advances the slot. A leading space or two spaces in a row
                    // therefore skip a slot, and the next word is read as stray text outside
                    // quotes and rejected with a syntax error.
                    if (currentParam < 2)
                    {
                        if (queryString[curIndex] == ' ')
                            currentParam++;
                        else
                            queryTokens[currentParam] += queryString[curIndex];
                    }
                    else if (tildaCount == 1)
                    {
                        // Inside a value, a '~' closes it. Every other character, spaces included,
                        // is kept as typed.
                        if (queryString[curIndex] == '~')
                        {
                            tildaCount = 0;

                            paramCount++;

                            // Adds a comma between values but not after the last one, using the
                            // line's total '~' count halved as the number of pairs. For ~a~ ~b~
                            // the total is 4, giving 2 pairs: after the first value closes,
                            // paramCount is 1 < 2 and a comma is added; after the second, 2 < 2
                            // fails. Any '~' elsewhere on the line also counts toward that total.
                            if (paramCount < queryString.Count(f => f == '~') / 2)
                                queryTokens[currentParam] += ",";
                        }
                        else
                            queryTokens[currentParam] += queryString[curIndex];
                    }
                    else
                    {
                        // After the comparison and outside a value, only spaces and an opening '~'
                        // are allowed. Any other character throws at once.
                        if (queryString[curIndex] == '~')
                            tildaCount = 1;
                        else if (queryString[curIndex] != ' ')
                            throw new Exception("Incorrect query syntax");
                    }

                    curIndex++;
                }

                // A value opened but never closed, as in LEVEL EQUALS "3, ends here with the
                // parser still inside quotes.
                if (tildaCount == 1)
                    throw new Exception("Incorrect query syntax");

                // Enum.Parse throws for an unknown or empty word, and the catch reports that as a
                // parse error. An empty value becomes null here. The Query is added before the
                // shape check below, but a throw there discards the whole list with the rest of
                // the search.
                queriesToProcess.Add(new Query(
                    (QuerySubject)Enum.Parse(typeof(QuerySubject), queryTokens[0]),
                    (QueryComparison)Enum.Parse(typeof(QueryComparison), queryTokens[1]),
                    queryTokens[2] == "" ? null : queryTokens[2],
                    paramCount
                ));

                // String Construct
                string parameterConstruct = "";
                // Builds a shape string with one ~PARAMETERn~ placeholder per comma-separated
                // piece, so the check below can compare the whole line's form against one fixed
                // pattern.
                if (queryTokens[2] != null) // a param doesn't have to be included
                {
                    // No comma means at most one value. An empty value, from "" or from no quotes
                    // at all, adds no placeholder.
                    if (queryTokens[2].Count(f => f == ',') == 0)
                    {
                        if (queryTokens[2].Length > 0)
                            parameterConstruct += " ~PARAMETER1~";
                    }
                    else
                    {
                        // Counting pieces by splitting on commas means one quoted value that
                        // contains a comma, such as "a,b", yields two placeholders, exactly as two
                        // separate values would.
                        for (int j = 0; j < queryTokens[2].Split(',').Length; j++)
                            parameterConstruct += " ~PARAMETER" + (j + 1) + "~";
                    }
                }
                // The three tokens start as empty strings and are never null here, so the
                // construct always begins with "<SUBJECT> <COMPARISON>" and only the parameter
                // part varies. For example, LEVEL EQUALS "3" gives "<SUBJECT> <COMPARISON>
                // ~PARAMETER1~".
                string construct = (queryTokens[0] == null ? "" : "<SUBJECT> ") + (queryTokens[1] == null ? "" : "<COMPARISON>") + parameterConstruct;
                // Writes the shape and the raw tokens, serialized by LitJson, to the Unity console
                // for each line.
                Debug.Log(construct + " | " + LitJson.JsonMapper.ToJson(queryTokens));
                
                // Check if Query String syntax is correct
                if ((QueryComparison)Enum.Parse(typeof(QueryComparison), queryTokens[1]) == QueryComparison.EXISTS || (QueryComparison)Enum.Parse(typeof(QueryComparison), queryTokens[1]) == QueryComparison.DOES_NOT_EXIST)
                {
                    // EXISTS and DOES_NOT_EXIST must carry no value. An empty pair of quotes also
                    // passes, because it adds no placeholder.
                    if (construct != "<SUBJECT> <COMPARISON>")
                        throw new Exception("Incorrect query syntax");
                } else
                {
                    // Every other comparison needs exactly one non-empty value. A missing value,
                    // an empty "", two values, or one value containing a comma all fail here.
                    if (construct != "<SUBJECT> <COMPARISON> ~PARAMETER1~")
                        throw new Exception("Incorrect query syntax");
                }
            }
            // Set only after every line has parsed and passed its shape check, so any exception
            // from here on is reported as a run error.
            doneParsing = true;

            // Runs synchronously inside the try, so its exceptions, including one from
            // AddSearchResult, reach the catch below.
            ProcessQueries(queriesToProcess);
        }
        catch (System.Exception e)
        {
            // Full message and stack trace go to the Unity console, while the popup gets a shorter
            // summary.
            Debug.LogError(e.Message + ", " + e.StackTrace);

            editor.SetQueryError("" + (doneParsing ? "COULD NOT RUN QUERY!\n\n" : "COULD NOT PARSE QUERY!\n\n") + e.Message + "\n" + e.TargetSite + "\nQuery Error Line Location: " + (line_index + 1));
            // The editor shows the popup filled by SetQueryError just above.
            editor.EnableQueryErrorPopup();
            // Hidden here because ProcessQueries, which normally hides it, either never ran or
            // stopped partway.
            loadingPopup.gameObject.SetActive(false);
            
            // Leaves the previous result rows as they were if parsing failed. If ProcessQueries
            // failed after hiding the rows, any rows it had already filled stay shown.
            return;
        }
    }

    /// <summary>
    /// Treats the query lines as a conjunction: an activity is shown only if it passes every line.
    /// It records each failing activity's ID in removeActivityIDs, then hides all rows and adds a
    /// row for each activity whose ID was never removed, in the editor's activity order. A value
    /// that int.Parse or bool.Parse rejects throws out to QuerySearch's catch and aborts the
    /// search.
    /// </summary>
    private void ProcessQueries(List<Query> queriesToProcess)
    {
        // Writes the parsed queries, serialized by LitJson, to the Unity console before any
        // filtering.
        Debug.Log(LitJson.JsonMapper.ToJson(queriesToProcess));

        // The loops run over this separate list built from the editor's activities, and both
        // passes below use the same list.
        List<ActivityMatrixEditor.Activity_MELNETRA> activities = new List<ActivityMatrixEditor.Activity_MELNETRA>(editor.GetActivities());

        // IDs that failed at least one line. Matching is by ID, so activities sharing an ID are
        // kept or dropped together. Every Contains call scans the list, so each check costs time
        // in proportion to its length.
        List<string> removeActivityIDs = new List<string>();

        // Do the processing
        foreach (ActivityMatrixEditor.Activity_MELNETRA activity in activities)
        {
            // Only true when an earlier activity with the same ID was already removed. In that
            // case none of this activity's lines are evaluated.
            if (removeActivityIDs.Contains(activity.id))
                continue;

            // Restarted for each activity so that, if a line throws, line_index points at that
            // line.
            line_index = 0;
            // Lines are still evaluated after an activity has failed one. A later line with an
            // unparsable value can therefore still throw, even though the activity was already
            // dropped.
            foreach (Query q in queriesToProcess)
            {
                // With no value, from an EXISTS line, parameters is an empty array. Branches that
                // read parameters[0] are reached only by comparisons that the shape check forced
                // to carry one value.
                string[] parameters = (q.parameters == null ? new string[0] : q.parameters.Split(','));

                // A subject and comparison pair with no branch below removes nothing, so that line
                // matches every activity. For example, ARMS LESS_THAN "1" passes the parser but
                // filters nothing.
                switch (q.subject)
                {
                    case QuerySubject.POSTER_DATA:
                        // EXISTS keeps only activities that have at least one poster data entry.
                        if (q.comparison == QueryComparison.EXISTS)
                        {
                            if (activity.posterData.Count == 0 && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_EXIST)
                        {
                            // DOES_NOT_EXIST keeps only activities with no poster data entries.
                            if (activity.posterData.Count > 0 && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.ID:
                        // ID tests lower-case both sides, so "ab12" matches "AB12". Each branch
                        // removes the activity when the stated relation does not hold.
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.id.ToLower() != parameters[0].ToLower() && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.id.ToLower() == parameters[0].ToLower()  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.CONTAINS)
                        {
                            // CONTAINS is a substring test on the lower-cased ID. For example,
                            // CONTAINS "12" keeps "AB12".
                            if (!activity.id.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_CONTAIN)
                        {
                            if (activity.id.ToLower().Contains(parameters[0].ToLower())  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.LEVEL:
                        // Each branch removes the activity when the opposite of the stated
                        // comparison holds. For example, LESS_THAN "3" removes levels 3 and up, so
                        // level 2 stays. A value that is not an integer makes int.Parse throw,
                        // which is reported as a run error.
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.level != int.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.level == int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN)
                        {
                            if (activity.level >= int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN_OR_EQUAL)
                        {
                            if (activity.level > int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN)
                        {
                            if (activity.level <= int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN_OR_EQUAL)
                        {
                            if (activity.level < int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.ARMS:
                        // bool.Parse accepts true or false in any letter case. Any other text
                        // throws and the search reports a run error. The following yes/no subjects
                        // use the same two branches on their own limbs field.
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.arms != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.arms == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.LEGS:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.legs != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.legs == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.TRUNK:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.trunk != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.trunk == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.HEAD:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.head != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.head == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.EYES_CLOSED:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.eyesClosed != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.eyesClosed == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.SITTING:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.sitting != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.sitting == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.TABLE:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.table != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.table == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.CHAIR:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.chair != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.chair == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.CUP:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.cup != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.cup == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.PEN:
                        // PEN reads the limbs.holdingPen field.
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.holdingPen != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.holdingPen == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.BEAN_BAGS:
                        // Handled like LEVEL, with all six numeric comparisons, but compares
                        // limbs.beanBags.
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.beanBags != int.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.beanBags == int.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN)
                        {
                            if (activity.limbs.beanBags >= int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN_OR_EQUAL)
                        {
                            if (activity.limbs.beanBags > int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN)
                        {
                            if (activity.limbs.beanBags <= int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN_OR_EQUAL)
                        {
                            if (activity.limbs.beanBags < int.Parse(parameters[0])  && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.GYM_BALL:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.gymBall != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.gymBall == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.WOBBLEBOARD:
                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            if (activity.limbs.wobbleboard != bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if (q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if (activity.limbs.wobbleboard == bool.Parse(parameters[0]) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.LOW_REPS:
                    case QuerySubject.MEDIUM_REPS:
                    case QuerySubject.HIGH_REPS:

                        // Repetitions are stored as text for each level block. The subject picks
                        // which of the three blocks to read, and LOW_REPS falls through to the low
                        // block.
                        string reps = activity.lowLevel.repetitions; // Default is low level
                        if (q.subject == QuerySubject.MEDIUM_REPS)
                            reps = activity.medLevel.repetitions;
                        else if (q.subject == QuerySubject.HIGH_REPS)
                            reps = activity.highLevel.repetitions;

                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            // An empty stored value removes the activity under every comparison
                            // here. Stored text that is not an integer makes int.Parse throw. For
                            // example, medium reps "10" with MORE_THAN "8": 10 <= 8 is false, so
                            // the activity stays.
                            if ((reps.Length == 0 || int.Parse(reps) != int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            // Because of the empty check, an activity with no stored value is
                            // removed even by DOES_NOT_EQUAL, although it differs from any number.
                            if ((reps.Length == 0 || int.Parse(reps) == int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN)
                        {
                            if ((reps.Length == 0 || int.Parse(reps) >= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN_OR_EQUAL)
                        {
                            if ((reps.Length == 0 || int.Parse(reps) > int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN)
                        {
                            if ((reps.Length == 0 || int.Parse(reps) <= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN_OR_EQUAL)
                        {
                            if ((reps.Length == 0 || int.Parse(reps) < int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.LOW_TIME:
                    case QuerySubject.MEDIUM_TIME:
                    case QuerySubject.HIGH_TIME:

                        // Same pattern as repetitions, reading timeInSeconds from the chosen level
                        // block.
                        string time = activity.lowLevel.timeInSeconds; // Default is low level
                        if (q.subject == QuerySubject.MEDIUM_TIME)
                            time = activity.medLevel.timeInSeconds;
                        else if (q.subject == QuerySubject.HIGH_TIME)
                            time = activity.highLevel.timeInSeconds;

                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            // As with repetitions, an empty time removes the activity, and a
                            // non-numeric time throws. For example, TIME LESS_THAN "30" removes a
                            // stored "30", since 30 >= 30.
                            if ((time.Length == 0 || int.Parse(time) != int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if ((time.Length == 0 || int.Parse(time) == int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN)
                        {
                            if ((time.Length == 0 || int.Parse(time) >= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN_OR_EQUAL)
                        {
                            if ((time.Length == 0 || int.Parse(time) > int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN)
                        {
                            if ((time.Length == 0 || int.Parse(time) <= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN_OR_EQUAL)
                        {
                            if ((time.Length == 0 || int.Parse(time) < int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.LOW_REST_TIME:
                    case QuerySubject.MEDIUM_REST_TIME:
                    case QuerySubject.HIGH_REST_TIME:

                        // Same pattern, reading restTimeInSeconds from the chosen level block.
                        string restTime = activity.lowLevel.restTimeInSeconds; // Default is low level
                        if (q.subject == QuerySubject.MEDIUM_REST_TIME)
                            restTime = activity.medLevel.restTimeInSeconds;
                        else if (q.subject == QuerySubject.HIGH_REST_TIME)
                            restTime = activity.highLevel.restTimeInSeconds;

                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            // An empty rest time removes the activity under every comparison. For
                            // example, EQUALS "15" keeps only a stored "15".
                            if ((restTime.Length == 0 || int.Parse(restTime) != int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if ((restTime.Length == 0 || int.Parse(restTime) == int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN)
                        {
                            if ((restTime.Length == 0 || int.Parse(restTime) >= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN_OR_EQUAL)
                        {
                            if ((restTime.Length == 0 || int.Parse(restTime) > int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN)
                        {
                            if ((restTime.Length == 0 || int.Parse(restTime) <= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN_OR_EQUAL)
                        {
                            if ((restTime.Length == 0 || int.Parse(restTime) < int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.LOW_REP_SECS:
                    case QuerySubject.MEDIUM_REP_SECS:
                    case QuerySubject.HIGH_REP_SECS:

                        // Same pattern, reading repSeconds from the chosen level block.
                        string repSeconds = activity.lowLevel.repSeconds; // Default is low level
                        if (q.subject == QuerySubject.MEDIUM_REP_SECS)
                            repSeconds = activity.medLevel.repSeconds;
                        else if (q.subject == QuerySubject.HIGH_REP_SECS)
                            repSeconds = activity.highLevel.repSeconds;

                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            // An empty value removes the activity. For example, MORE_THAN_OR_EQUAL
                            // "5" keeps "5" and "6" but removes "4".
                            if ((repSeconds.Length == 0 || int.Parse(repSeconds) != int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if ((repSeconds.Length == 0 || int.Parse(repSeconds) == int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN)
                        {
                            if ((repSeconds.Length == 0 || int.Parse(repSeconds) >= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN_OR_EQUAL)
                        {
                            if ((repSeconds.Length == 0 || int.Parse(repSeconds) > int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN)
                        {
                            if ((repSeconds.Length == 0 || int.Parse(repSeconds) <= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN_OR_EQUAL)
                        {
                            if ((repSeconds.Length == 0 || int.Parse(repSeconds) < int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.LOW_TOTAL_REPS:
                    case QuerySubject.MEDIUM_TOTAL_REPS:
                    case QuerySubject.HIGH_TOTAL_REPS:

                        // Same pattern, reading totalRepetitions from the chosen level block.
                        string totalReps = activity.lowLevel.totalRepetitions; // Default is low level
                        if (q.subject == QuerySubject.MEDIUM_TOTAL_REPS)
                            totalReps = activity.medLevel.totalRepetitions;
                        else if (q.subject == QuerySubject.HIGH_TOTAL_REPS)
                            totalReps = activity.highLevel.totalRepetitions;

                        if (q.comparison == QueryComparison.EQUALS)
                        {
                            // An empty total removes the activity. For example, LESS_THAN_OR_EQUAL
                            // "20" keeps "20" and removes "21".
                            if ((totalReps.Length == 0 || int.Parse(totalReps) != int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_EQUAL)
                        {
                            if ((totalReps.Length == 0 || int.Parse(totalReps) == int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN)
                        {
                            if ((totalReps.Length == 0 || int.Parse(totalReps) >= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.LESS_THAN_OR_EQUAL)
                        {
                            if ((totalReps.Length == 0 || int.Parse(totalReps) > int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN)
                        {
                            if ((totalReps.Length == 0 || int.Parse(totalReps) <= int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.MORE_THAN_OR_EQUAL)
                        {
                            if ((totalReps.Length == 0 || int.Parse(totalReps) < int.Parse(parameters[0])) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.NOTES:

                        // Notes are searched as a case-insensitive substring. For example,
                        // CONTAINS "bal" keeps notes reading "Ball toss".
                        if (q.comparison == QueryComparison.CONTAINS)
                        {
                            if (!activity.notes.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_CONTAIN)
                        {
                            if (activity.notes.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;

                    case QuerySubject.ACTIVITY_TEXT:

                        // Case-insensitive substring test on the activity text. DOES_NOT_CONTAIN
                        // removes any activity whose text includes the value.
                        if (q.comparison == QueryComparison.CONTAINS)
                        {
                            if (!activity.activityText.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_CONTAIN)
                        {
                            if (activity.activityText.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;

                    case QuerySubject.BRAIN_SKILLS_TARGETED:

                        // Case-insensitive substring test on the brain skills text.
                        if (q.comparison == QueryComparison.CONTAINS)
                        {
                            if (!activity.brainSkillsTargeted.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_CONTAIN)
                        {
                            if (activity.brainSkillsTargeted.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                    case QuerySubject.MOVEMENT_TAG:

                        // Case-insensitive substring test on the movement tag.
                        if (q.comparison == QueryComparison.CONTAINS)
                        {
                            if (!activity.movementTag.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        else if(q.comparison == QueryComparison.DOES_NOT_CONTAIN)
                        {
                            if (activity.movementTag.ToLower().Contains(parameters[0].ToLower()) && !removeActivityIDs.Contains(activity.id))
                                removeActivityIDs.Add(activity.id);
                        }
                        break;
                }

                // Advances only after a line has been evaluated, so a throw inside the switch
                // leaves line_index on the failing line.
                line_index++;
            }
        }

        // Clear the query
        for (int i = 0; i < queryOutput.childCount; i++)
            queryOutput.GetChild(i).gameObject.SetActive(false);

        // Rows are filled only after every activity has been judged, in the order of the activity
        // list, and only for IDs that were never removed.
        foreach (ActivityMatrixEditor.Activity_MELNETRA activity in activities)
            if (!removeActivityIDs.Contains(activity.id))
                AddSearchResult(activity.id, activity.activityText);

        // Puts the results scrollbar back to 1 so the new list is shown from that end.
        verticalScrollbar.value = 1;
        // The search has finished, so the loading popup is hidden.
        loadingPopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills one hidden row under queryOutput with an activity's ID and text, then shows it. The
    /// loop keeps the last inactive child it finds, so successive calls take rows from the end of
    /// the pool backwards, and matches appear in reverse activity order among the siblings. When no
    /// inactive child remains, result stays null and the Find call below throws.
    /// </summary>
    public void AddSearchResult(string codeID, string activityText)
    {
        // Create a new result
        Transform result = null;
        for (int i = 0; i < queryOutput.childCount; i++)
            if (!queryOutput.GetChild(i).gameObject.activeInHierarchy)
                result = queryOutput.GetChild(i);

        // Add the result data into it 
        result.Find("CodeID").GetComponent<TextMeshProUGUI>().text = codeID;
        // Newlines are replaced by the two characters backslash and n, so each row shows its text
        // on one line.
        result.Find("ExerciseText").GetComponent<TextMeshProUGUI>().text = activityText.Replace("\n", "\\n");
        // Rows are reused between searches, so old listeners are removed first. Without this, one
        // click would also open every activity the row had shown before.
        result.Find("OpenExerciseButton").GetComponent<Button>().onClick.RemoveAllListeners();
        // The delegate captures this call's codeID. On click it selects that ID in the editor's
        // dropdown, then calls GrabActivity, then closes the search popup, in that order.
        result.Find("OpenExerciseButton").GetComponent<Button>().onClick.AddListener(delegate
        {
            editor.LoadActivityIDsIntoDropdown(codeID, false);
            editor.GrabActivity();
            editor.DismissSearchPopup();
        });
        // Once active, the row is no longer picked by the inactive-child search, so the next call
        // takes a different row.
        result.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides every row and resets the results scrollbar to 1. The query text and the loading popup
    /// are left as they are.
    /// </summary>
    public void ClearSearch()
    {
        for (int i = 0; i < queryOutput.childCount; i++)
            queryOutput.GetChild(i).gameObject.SetActive(false);
        verticalScrollbar.value = 1;
    }

    public void EnableHelpPopup()
    {
        // Shows the help popup at whatever scroll position DismissHelpPopup last set.
        helpPopup.gameObject.SetActive(true);
    }

    public void DismissHelpPopup()
    {
        // Resetting before hiding means the help text opens at value 1 the next time it is shown.
        helpVerticalScrollbar.value = 1;
        helpPopup.gameObject.SetActive(false);
    }
}
