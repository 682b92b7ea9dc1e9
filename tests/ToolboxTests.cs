/*
 * Exercises the two matrix editors in the Toolbox scene, with no server running. The first half
 * writes the four-exercise Matrix to a file and loads it through a file dialog whose answer the
 * tests set in FileDialog.Ask. It then drives the query box and the save path. Query lines take
 * the form FIELD OPERATOR "value", and Results reads back the code ids of the active result rows.
 * The second half writes two SamFile copies into the GUI editor's folder, drives that editor
 * through GUI commands, and reads GUI.LastFrame to see the buttons it drew.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ToolboxTests
{
    // Four exercises: D101 level 1 timed; D102 level 3 with poster data; F201 level 3 with arms, by reps; S301 level 5, notes.
    const string Matrix = @"{""versionNumber"":""1"",""matrixName"":""activitymatrix_v1_melnetra"",""activities"":[
      {""id"":""D101"",""level"":1,""activityText"":""March on the spot.<time><group>*\nRest<rest><group>*\n<totreps><group>"",""movementTag"":""March"",""brainSkillsTargeted"":""Focus."",""notes"":"""",
       ""lowLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""30"",""restTimeInSeconds"":""5"",""totalRepetitions"":""2""},
       ""medLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""40"",""restTimeInSeconds"":""5"",""totalRepetitions"":""2""},
       ""highLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""50"",""restTimeInSeconds"":""5"",""totalRepetitions"":""2""},
       ""limbs"":{""legs"":true,""chairPos"":0,""beanBags"":0},""posterData"":[]},
      {""id"":""D102"",""level"":3,""activityText"":""Step to the side.<time><group>*\n<totreps><group>"",""movementTag"":""Step"",""brainSkillsTargeted"":""Balance."",""notes"":"""",
       ""lowLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""20"",""restTimeInSeconds"":"""",""totalRepetitions"":""1""},
       ""medLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""25"",""restTimeInSeconds"":"""",""totalRepetitions"":""1""},
       ""highLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""30"",""restTimeInSeconds"":"""",""totalRepetitions"":""1""},
       ""limbs"":{""legs"":true,""chairPos"":0,""beanBags"":2},""posterData"":[{""group_no"":1,""side"":1,""sequence"":[1,2]}]},
      {""id"":""F201"",""level"":3,""activityText"":""Lift both arms.<reps><group>*\n<totreps><group>"",""movementTag"":""Lift"",""brainSkillsTargeted"":""Focus. Memory."",""notes"":"""",
       ""lowLevel"":{""repetitions"":""8"",""repSeconds"":"""",""timeInSeconds"":"""",""restTimeInSeconds"":"""",""totalRepetitions"":""2""},
       ""medLevel"":{""repetitions"":""10"",""repSeconds"":"""",""timeInSeconds"":"""",""restTimeInSeconds"":"""",""totalRepetitions"":""2""},
       ""highLevel"":{""repetitions"":""12"",""repSeconds"":"""",""timeInSeconds"":"""",""restTimeInSeconds"":"""",""totalRepetitions"":""2""},
       ""limbs"":{""arms"":true,""chairPos"":0,""beanBags"":0},""posterData"":[]},
      {""id"":""S301"",""level"":5,""activityText"":""Stand on one leg.<time><group>*\nRest<rest><group>*\n<totreps><group>"",""movementTag"":""Stand"",""brainSkillsTargeted"":""Balance."",""notes"":""Needs the Wobbleboard"",
       ""lowLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""15"",""restTimeInSeconds"":""10"",""totalRepetitions"":""3""},
       ""medLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""20"",""restTimeInSeconds"":""10"",""totalRepetitions"":""3""},
       ""highLevel"":{""repetitions"":"""",""repSeconds"":"""",""timeInSeconds"":""25"",""restTimeInSeconds"":""10"",""totalRepetitions"":""3""},
       ""limbs"":{""legs"":true,""wobbleboard"":true,""chairPos"":0,""beanBags"":0},""posterData"":[]}
    ]}";

    /// <summary>Starts at the Toolbox scene and loads the matrix through the editor's file dialog, with its load button.</summary>
    static AppRun LoadedEditor(out string path)
    {
        // Both the written file and the dialog's answer use this one path under
        // Application.dataPath, so the load reads exactly what was just written.
        var run = new AppRun(withServer: false, startScene: "Toolbox");
        string file = path = Path.Combine(Application.dataPath, "matrix.txt");
        File.WriteAllText(file, Matrix);
        // The dialog returns this path whatever it is asked, so the load and any later dialog read
        // the same file until a test replaces Ask.
        FileDialog.Ask = question => file;
        // Lets the Toolbox scene run briefly before the first click looks up the load button.
        run.Run(0.2f);
        run.Type("click loadMatrixButton");
        return run;
    }

    static void Search(AppRun run, string query)
    {
        // Put in the field as typed there: a device line holds no newline.
        AppRun.Find("queryField").GetComponent<TMP_InputField>().text = query;
        run.Type("click searchButton");
    }

    /// <summary>
    /// Inactive rows are ignored, and the ids are sorted so the asserts do not depend on the order
    /// the rows are displayed in.
    /// </summary>
    static string[] Results() =>
        AppRun.Find("queryOutput").transform.Cast<Transform>().Where(r => r.gameObject.activeSelf)
            .Select(r => r.Find("CodeID").GetComponent<TextMeshProUGUI>().text).OrderBy(id => id).ToArray();

    [Fact]
    public void QueryOverALoadedMatrixFindsItsExercisesAndNoOthers()
    {
        using var run = LoadedEditor(out _);
        run.Type("click searchModeButton");
        // The query goes in here through the set command; Search assigns the text directly, which
        // the multi-line queries need.
        run.Type("set queryField LEVEL MORE_THAN \"2\"");
        run.Type("click searchButton");
        // Levels 3, 3 and 5 are above 2, so D101 at level 1 is the only exercise left out.
        Assert.Equal(new[] { "D102", "F201", "S301" }, Results());
        // The error popup stays hidden for a query that both parsed and ran.
        Assert.False(AppRun.Find("queryErrorPopup").activeSelf);
    }

    [Fact]
    public void AnExerciseAddedAndSavedIsInTheFileReadBack()
    {
        using var run = LoadedEditor(out string path);
        // The save goes to a second file beside the loaded one, so the read below sees only the
        // saved output.
        string saved = Path.Combine(Path.GetDirectoryName(path), "saved.txt");
        FileDialog.Ask = question => saved;
        // A save needs a new version; the version field is committed as the add popup opens.
        run.Type("set versionField 2");
        run.Type("click addNewExerciseButton");
        // After the focus button, the popup shows a generated code; the regex below expects F
        // followed by three digits, the first of them not zero.
        run.Type("click focusButton");
        string code = AppRun.Find("newCodeText").GetComponent<TextMeshProUGUI>().text;
        run.Type("click addNewExercisePopupCreateButton");
        run.Type("set displayNotesField Bring a chair");
        run.Type("click saveMatrixButton");

        // Reads the file back with LitJson into the editor's own matrix type, so the field names
        // must match that class.
        var matrix = JsonMapper.ToObject<ActivityMatrixEditor.ActivityMatrix_MELNETRA>(File.ReadAllText(saved));
        Assert.Equal("2", matrix.versionNumber);
        // Saving under version 2 also renames the matrix: the v1 in the loaded name becomes v2.
        Assert.Equal("activitymatrix_v2_melnetra", matrix.matrixName);
        // The four loaded exercises keep their order, and the new exercise is appended last.
        Assert.Equal(new[] { "D101", "D102", "F201", "S301", code }, matrix.activities.Select(a => a.id));
        var added = matrix.activities.Last();
        Assert.Matches("^F[1-9][0-9][0-9]$", code);
        Assert.Equal("Bring a chair", added.notes);
        // The added exercise is filled from defaults: a low-level time of 30 and the activity text
        // checked on the next line.
        Assert.Equal("30", added.lowLevel.timeInSeconds);
        Assert.Equal("Example text.<time><group>*\nRest<rest><group>*\n<totreps><group>", added.activityText);
    }

    /// <summary>
    /// Each row pairs one query with the sorted ids it should leave. ID EQUALS "d101" still finds
    /// D101, and "focus. memory" matches "Focus. Memory.", so text compares ignore case. LOW_TIME
    /// MORE_THAN "10" leaves out F201, whose time is empty. LOW_REST_TIME DOES_NOT_EQUAL "5" keeps
    /// only S301 (10); D102, with an empty rest time, is excluded too. ACTIVITY_TEXT
    /// DOES_NOT_CONTAIN "&lt;rest&gt;" keeps the two texts without a rest step.
    /// </summary>
    [Theory]
    [InlineData("ID EQUALS \"d101\"", "D101")]
    [InlineData("ID DOES_NOT_CONTAIN \"D\"", "F201 S301")]
    [InlineData("LEVEL LESS_THAN \"3\"", "D101")]
    [InlineData("LEVEL LESS_THAN_OR_EQUAL \"3\"", "D101 D102 F201")]
    [InlineData("LEVEL DOES_NOT_EQUAL \"3\"", "D101 S301")]
    [InlineData("ARMS EQUALS \"True\"", "F201")]
    [InlineData("BEAN_BAGS MORE_THAN_OR_EQUAL \"2\"", "D102")]
    [InlineData("POSTER_DATA EXISTS", "D102")]
    [InlineData("POSTER_DATA DOES_NOT_EXIST", "D101 F201 S301")]
    // An activity without a value for the level field never matches a number.
    [InlineData("LOW_TIME MORE_THAN \"10\"", "D101 D102 S301")]
    [InlineData("HIGH_REPS EQUALS \"12\"", "F201")]
    [InlineData("LOW_REST_TIME DOES_NOT_EQUAL \"5\"", "S301")]
    [InlineData("NOTES CONTAINS \"wobble\"", "S301")]
    [InlineData("BRAIN_SKILLS_TARGETED CONTAINS \"focus. memory\"", "F201")]
    [InlineData("ACTIVITY_TEXT DOES_NOT_CONTAIN \"<rest>\"", "D102 F201")]
    // Lines are joined with AND.
    [InlineData("LEVEL MORE_THAN \"2\"\nLEGS EQUALS \"true\"", "D102 S301")]
    // A pair with no rule of its own leaves every exercise in.
    [InlineData("ARMS LESS_THAN \"1\"", "D101 D102 F201 S301")]
    public void EachComparisonKeepsTheExercisesItHoldsFor(string query, string expected)
    {
        using var run = LoadedEditor(out _);
        run.Type("click searchModeButton");
        // Search is used so the two-line AND row keeps its newline.
        Search(run, query);
        Assert.False(AppRun.Find("queryErrorPopup").activeSelf);
        // The expected ids are space-separated, in the same sorted order that Results returns.
        Assert.Equal(expected.Split(' '), Results());
    }

    [Theory]
    [InlineData("level EQUALS \"1\"", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("LEVEL  EQUALS \"1\"", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("LEVEL EQUALS 1", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("LEVEL EQUALS \"1", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("LEVEL EQUALS \"1\" \"2\"", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("LEVEL EQUALS", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("POSTER_DATA EXISTS \"1\"", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("NOTES CONTAINS \"a,b\"", "COULD NOT PARSE QUERY!", 1)]
    [InlineData("ID EQUALS \"D101\"\n", "COULD NOT PARSE QUERY!", 2)]
    [InlineData("LEVEL EQUALS \"three\"", "COULD NOT RUN QUERY!", 1)]
    [InlineData("ID CONTAINS \"D\"\nARMS EQUALS \"yes\"", "COULD NOT RUN QUERY!", 2)]
    public void AQueryThatCannotBeReadOrRunShowsWhereAndListsNothing(string query, string heading, int line)
    {
        using var run = LoadedEditor(out _);
        run.Type("click searchModeButton");
        // A valid search runs first, so the failing query follows a completed search rather than a
        // fresh screen.
        Search(run, "ID CONTAINS \"1\"");
        Search(run, query);
        Assert.True(AppRun.Find("queryErrorPopup").activeSelf);
        string shown = AppRun.Find("queryErrorPopupText").GetComponent<TextMeshProUGUI>().text;
        Assert.StartsWith(heading, shown);
        Assert.EndsWith("Query Error Line Location: " + line, shown);
        // The loading popup must not be left showing after the failure.
        Assert.False(AppRun.Find("loadingPopup").activeSelf);
    }

    /// <summary>
    /// VERSION and NAME are replaced per file. Each level holds only the fields its activity type
    /// uses: a time for D1 and repetitions for F1.
    /// </summary>
    const string SamFile = @"{""versionNumber"":""VERSION"",""matrixName"":""NAME"",""activities"":[
      {""id"":""D1"",""level"":1,""activityText"":""March.<time><group><totreps>"",""movementTag"":""March"",""brainSkillsTargeted"":""Focus."",
       ""lowLevel"":{""timeInSeconds"":""30"",""totalRepetitions"":""2""},""medLevel"":{""timeInSeconds"":""40"",""totalRepetitions"":""2""},
       ""highLevel"":{""timeInSeconds"":""50"",""totalRepetitions"":""2""},""limbs"":{""legs"":true}},
      {""id"":""F1"",""level"":2,""activityText"":""Lift.<reps><group><totreps>"",""movementTag"":""Lift"",""brainSkillsTargeted"":""Focus."",
       ""lowLevel"":{""repetitions"":""8"",""totalRepetitions"":""2""},""medLevel"":{""repetitions"":""10"",""totalRepetitions"":""2""},
       ""highLevel"":{""repetitions"":""12"",""totalRepetitions"":""2""},""limbs"":{""arms"":true}}]}";

    /// <summary>Starts at the Toolbox scene with two matrix files, Core version 1 and Extra version 2, in the GUI editor's folder.</summary>
    static AppRun GuiEditor(out string folder)
    {
        var run = new AppRun(withServer: false, startScene: "Toolbox");
        // The listing asserts below depend on the files sitting in this folder under dataPath and
        // being named Name_V<version>.sam.txt, the same form as the Extra_V3 file the save
        // produces.
        folder = Path.Combine(Application.dataPath, "Activity Matrix Files");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Core_V1.sam.txt"), SamFile.Replace("VERSION", "1").Replace("NAME", "Core"));
        File.WriteAllText(Path.Combine(folder, "Extra_V2.sam.txt"), SamFile.Replace("VERSION", "2").Replace("NAME", "Extra"));
        // Runs briefly so the editor has drawn a frame and GUI.LastFrame lists both files.
        run.Run(0.2f);
        return run;
    }

    [Fact]
    public void TheGuiEditorListsEachMatrixFileAndSavesAnEditedActivityUnderItsNewVersion()
    {
        using var run = GuiEditor(out string folder);
        // Each file's button label is its matrix name, two spaces, then "Ver:" and its version.
        Assert.Contains("button Core  Ver: 1", GUI.LastFrame);
        Assert.Contains("button Extra  Ver: 2", GUI.LastFrame);

        // The gui command presses the button with that label; the type command puts text into a
        // field picked by its number, as the trailing comments say.
        run.Type("gui Extra  Ver: 2");
        run.Type("type 1 3");                       // the main menu's version field
        run.Type("gui Dynamic");
        run.Type("gui D1");
        run.Type("type 19 Walk.<time><group><totreps>");   // the activity text
        run.Type("gui Save");                       // opens the validator
        run.Type("gui Save");                       // saves
        // Raising the version from 2 to 3 makes the save write Extra_V3.sam.txt. Only D1's text
        // was edited, so F1 must come back unchanged.
        var saved = JsonMapper.ToObject<ActivityMatrix.Activitymatrix>(File.ReadAllText(Path.Combine(folder, "Extra_V3.sam.txt")));
        Assert.Equal("Walk.<time><group><totreps>", saved.activities.Single(a => a.id == "D1").activityText);
        Assert.Equal("Lift.<reps><group><totreps>", saved.activities.Single(a => a.id == "F1").activityText);

        // Three Backs lead out of the editor, and Toolbox reopens the listing, which must now show
        // the V3 file alongside both originals.
        run.Type("gui Back");
        run.Type("gui Back");
        run.Type("gui Back");
        run.Type("gui Toolbox");
        run.Run(0.2f);
        Assert.Equal(new[] { "button Core  Ver: 1", "button Extra  Ver: 2", "button Extra  Ver: 3" },
            GUI.LastFrame.Where(l => l.Contains(" Ver: ")).OrderBy(l => l));
        // No exception may be logged anywhere during the edit and save.
        Assert.Empty(UnityEngine.StandIn.Player.Errors);
    }

    [Fact]
    public void AMatrixOpenedAfterAnotherListsOnlyItsOwnActivitiesAndItsOtherScreenSaves()
    {
        using var run = GuiEditor(out string folder);
        // Core is opened and left first, so Extra is the second matrix opened in the same session.
        run.Type("gui Core  Ver: 1");
        run.Type("gui Back");
        run.Type("gui Extra  Ver: 2");
        run.Type("type 1 3");                       // the main menu's version field
        run.Type("gui Dynamic");
        run.Run(0.1f);
        // Both matrices hold a D1, so a second "button D1" would mean Core's activities were kept
        // alongside Extra's.
        Assert.Single(GUI.LastFrame, l => l == "button D1");

        run.Type("gui D1");
        // Switches to the activity's other screen; saving from there must still write the new
        // version's file.
        run.Type("gui Other");
        run.Type("gui Save");                       // opens the validator
        run.Type("gui Save");                       // saves
        Assert.True(File.Exists(Path.Combine(folder, "Extra_V3.sam.txt")));
        Assert.Empty(UnityEngine.StandIn.Player.Errors);
    }
}
