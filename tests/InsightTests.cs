using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;
using Xunit;

public class InsightTests
{
    const string Manager = "\"Main Camera\" InsightManager.";

    /// <summary>Logs in as a member the test marked paid (with the account changes given), whose insight is due today, waits
    /// for the dashboard to have its data, and opens the insight with the dashboard's insight dial (the onboarding checklist's
    /// Next during the tutorial).</summary>
    static AppRun OpenInsight(string appType = "3", Action<StandIn.Account> account = null, params int[] uploaded) => OpenInsight(false, appType, account, uploaded);

    /// <summary>As above, as a debug build when debugBuild is true (the screens' debug buttons show).</summary>
    static AppRun OpenInsight(bool debugBuild, string appType, Action<StandIn.Account> account, params int[] uploaded)
    {
        var run = new AppRun(beforeBoot: () => { if (debugBuild) MCP.appBuild = MCP.AppBuild.Debug; }, seed: store =>
        {
            store.AddAccount("alice", "secret", appType);
            store.MarkPaid("alice");
            // Assessments of this insight already uploaded: the server's sanity number starts the member at the first one without.
            store.Edit("alice", a =>
            {
                account?.Invoke(a);
                // Due today: the first course started one insight interval back for each insight done.
                a.firstCourseStart = DateTime.Today.AddDays(-a.profile.currentInsightNumberVanity * store.Data.insightIntervalDays);
                a.insightUploads.AddRange(uploaded.Select(kind => new StandIn.InsightUpload { insightNumber = a.profile.currentInsightNumberVanity, assessment = kind, json = "[]" }));
            });
        });
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true
            || (AppRun.SceneLoaded("OnboardingChecklist") && GameObject.Find("loadingPopup") == null && GameObject.Find("nextButton") != null)));
        if (AppRun.SceneLoaded("HomeScreen")) run.Type("click UICamera/insightDialButton");
        else run.Type("click nextButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("InsightIntro_Screen") && !AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("OnboardingChecklist") && InsightManager.Instance != null));
        s_ErrorsBefore = Player.Errors.Count;
        return run;
    }

    static int s_ErrorsBefore;

    /// <summary>The exceptions logged since the insight opened.</summary>
    static List<Exception> InsightErrors => Player.Errors.Skip(s_ErrorsBefore).ToList();

    static InsightManager Insight => InsightManager.Instance;

    /// <summary>From the welcome page through the device page (device and input chosen) to the first assessment's brain-skills page.</summary>
    static void ChooseDeviceAndStart(AppRun run)
    {
        run.Type("click WelcomePage/nextButton");
        Assert.Equal(1, Insight.currentScreenIndex);
        run.Type("click DevicePage/Device2");
        run.Type("click DevicePage/Input3");
        run.Type("click DevicePage/deviceNextButton");
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 2 && !Insight.loadingPanelObj.activeSelf && InsightManager.BuildSpecific_GetInsightSceneNames().Any(AppRun.SceneLoaded)));
    }

    /// <summary>Brain-skills page, then each instruction line (paging the demo), to the practice or main screen.</summary>
    static void ReadInstructions(AppRun run, string scene)
    {
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(scene) && Insight.currentScreenIndex == 2 && !Insight.loadingPanelObj.activeSelf));
        run.Type("click BrainSkillsPage/nextButton");
        if (Insight.currentScreenIndex == 3)
        {
            // The demo plays (its pause overlay) through a loop, and the instructions page back and forth.
            run.Type("click DemoCanvas/Demo/pauseOverlay");
            run.Run(20);
            run.Type("click InstructionsPage/nextButton");
            if (Insight.currentScreenIndex == 3) run.Type("click InstructionsPage/previousInstructionButton");
        }
        while (Insight.currentScreenIndex == 3) run.Type("click InstructionsPage/nextButton");
    }

    static List<JsonNode> Uploads(AppRun run, int assessment) =>
        run.Server.Store.Find("alice").insightUploads.Where(u => u.assessment == assessment).Select(u => JsonNode.Parse(u.json)).ToList();

    /// <summary>Memory (short or long term): the picture shows for its time (short term), then each question is answered with its
    /// answer's toggle and submitted.</summary>
    static List<string> Memory(AppRun run, string scene)
    {
        ReadInstructions(run, scene);
        Assert.Equal(5, Insight.currentScreenIndex);
        Assert.True(run.RunUntil(() => GameObject.Find("MemoryCanvas/questionParentObj") != null));
        var given = new List<string>();
        for (int q = 0; q < 10; q++)
        {
            string answer = (q % 4 + 1).ToString();
            run.Type("click MemoryCanvas/questionParentObj/Answer" + answer);
            run.Type("click MemoryCanvas/submitButtonObj");
            given.Add(answer);
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded(scene)));
        return given;
    }

    /// <summary>Self-assessment: three questions a page, each given the rating (1-6) asked for, then Next page.</summary>
    static void SelfAssessmentAnswers(AppRun run, int[] ratings)
    {
        ReadInstructions(run, "SelfAssessment");
        Assert.Equal(5, Insight.currentScreenIndex);
        for (int page = 0; page * 3 < ratings.Length; page++)
        {
            for (int q = 0; q < 3 && page * 3 + q < ratings.Length; q++)
                run.Type("click SelfCanvas/QuestionArea/Question" + (q + 1) + "/" + ratings[page * 3 + q]);
            Assert.True(AppRun.Find("SelfCanvas/nextButtonObj").GetComponent<Button>().interactable);
            run.Type("click SelfCanvas/nextButtonObj");
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded("SelfAssessment")));
    }

    /// <summary>The complete page's Next: the server's next assessment loads and its brain-skills page shows.</summary>
    static void NextAssessment(AppRun run, string scene)
    {
        Assert.Equal(6, Insight.currentScreenIndex);
        run.Type("click InsightCompletePage/nextButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(scene) && Insight.currentScreenIndex == 2 && !Insight.loadingPanelObj.activeSelf));
    }

    static string Text(string path) => AppRun.Find(path).GetComponent<TMP_Text>().text;

    /// <summary>The box that shows the attention stimulus (1-4) and the stimulus, or 0 when none shows.</summary>
    static (int box, string stimulus) AttentionStimulus()
    {
        for (int box = 1; box <= 4; box++)
        {
            GameObject answer = GameObject.Find("AttentionCanvas/Grid/Box" + box + "/Answer");
            if (answer != null && answer.GetComponent<TMP_Text>().text.Length > 0) return (box, answer.GetComponent<TMP_Text>().text);
        }
        return (0, null);
    }

    static readonly Dictionary<string, string> AttentionButtons = new Dictionary<string, string>
        { ["V"] = "vowelButtonGameObject", ["C"] = "consonantButtonGameObject", ["E"] = "evenButtonGameObject", ["O"] = "oddButtonGameObject" };

    /// <summary>Attention: 30 practice trials answered right, then the scored trials, some answered wrong and the no-go
    /// (black border) ones left to run out; begin is pressed whenever the round pauses.</summary>
    static List<string> Attention(AppRun run)
    {
        ReadInstructions(run, "AttentionAssessmentBaseGame");
        Assert.Equal(4, Insight.currentScreenIndex);
        const string begin = "click AttentionCanvas/beginButtonObj";
        run.Type(begin);
        var given = new List<string>();
        int answered = 0;
        while (Uploads(run, 1).Count == 0)
        {
            var (box, stimulus) = AttentionStimulus();
            if (box == 0)
            {
                // The next stimulus, or begin when the round pauses.
                Assert.True(run.RunUntil(() => AttentionStimulus().box != 0 || GameObject.Find("AttentionCanvas/beginButtonObj") != null || Uploads(run, 1).Count > 0));
                if (AttentionStimulus().box == 0 && Uploads(run, 1).Count == 0) run.Type(begin);
                continue;
            }
            string trial = Text("AttentionCanvas/trialNumber");
            if (AppRun.Find("AttentionCanvas/Grid").GetComponent<Image>().color == Color.black)
            {
                Assert.True(run.RunUntil(() => Text("AttentionCanvas/trialNumber") != trial, 6));
                given.Add("NG");
            }
            else
            {
                bool letter = box <= 2;
                bool yes = letter ? "AEIOU".Contains(stimulus[0]) : "02468".Contains(stimulus[1]);
                if (Insight.currentScreenIndex == 5 && ++answered % 5 == 0) yes = !yes;
                string answer = letter ? (yes ? "V" : "C") : (yes ? "E" : "O");
                run.Type("click AttentionCanvas/" + AttentionButtons[answer]);
                given.Add(answer);
            }
            run.Run(2 * AppRun.FrameSeconds);
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded("AttentionAssessmentBaseGame")));
        return given;
    }

    /// <summary>Corsi blocks: the blocks that light up, in order.</summary>
    static Func<List<int>> WatchBlocks()
    {
        CorsiBlocks corsi = AppRun.Find("CorsiCanvas").GetComponent<CorsiBlocks>();
        var lit = new bool[corsi.blockObjs.Count];
        var shown = new List<int>();
        return () =>
        {
            for (int i = 0; i < lit.Length; i++)
            {
                bool now = corsi.blockObjs[i].GetComponent<Image>().sprite == corsi.highlightedSprite[0];
                if (now && !lit[i]) shown.Add(i + 1);
                lit[i] = now;
            }
            return shown;
        };
    }

    /// <summary>Digit span: the numbers spoken, in order.</summary>
    static Func<List<int>> ListenForDigits()
    {
        AudioSource speech = SoundManager.Instance.GetSpeechAudioSource();
        bool Number() => speech.isPlaying && speech.clip.name.StartsWith("insight_numbers_");
        // A number still playing from the demo is not this trial's.
        bool was = Number();
        var heard = new List<int>();
        return () =>
        {
            bool now = Number();
            if (now && !was) heard.Add(int.Parse(speech.clip.name.Substring("insight_numbers_".Length)));
            was = now;
            return heard;
        };
    }

    /// <summary>A span task (Corsi blocks, digit span): each trial's sequence is taken in as the screen gives it, then tapped back
    /// in the order it asks for; practice trials right, main trial n right or wrong as right(n) says. Returns the answers tapped.</summary>
    static List<List<int>> SpanTask(AppRun run, string scene, string canvas, int assessment, Func<Func<List<int>>> watch, Func<int, bool> right, bool allReverse = false)
    {
        ReadInstructions(run, scene);
        Assert.Equal(4, Insight.currentScreenIndex);
        var given = new List<List<int>>();
        int mainTrial = 0;
        run.Type("click " + canvas + "/nextButton");
        while (Uploads(run, assessment).Count == 0)
        {
            Func<List<int>> shown = watch();
            Assert.True(run.RunUntil(() =>
            {
                shown();
                return Uploads(run, assessment).Count > 0 || GameObject.Find(canvas + "/nextButton") != null
                    || AppRun.Find(canvas + "/Blocks/Block1").GetComponent<Button>().interactable;
            }));
            if (Uploads(run, assessment).Count > 0) break;
            if (GameObject.Find(canvas + "/nextButton") != null) { run.Type("click " + canvas + "/nextButton"); continue; }
            var answer = shown().ToList();
            if (allReverse || Text(canvas + "/orderTextObj") == MCP.Text("insight_assessment02_practice01_sidebaraction02")) answer.Reverse();
            if (Insight.currentScreenIndex == 5 && !right(mainTrial++)) answer[answer.Count - 1] = answer[answer.Count - 1] % 9 + 1;
            foreach (int item in answer)
            {
                // A block just tapped takes taps again a moment later.
                Assert.True(run.RunUntil(() => AppRun.Find(canvas + "/Blocks/Block" + item).GetComponent<Button>().interactable));
                run.Type("click " + canvas + "/Blocks/Block" + item);
            }
            run.Type("click " + canvas + "/submitButton");
            // The screen takes up the tap in its next frame.
            run.Run(AppRun.FrameSeconds);
            given.Add(answer);
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded(scene)));
        return given;
    }

    /// <summary>The trials of a span upload that were answered, with the upload's highest spans.</summary>
    static (List<List<int>> answers, JsonArray trials, string forward, string reverse) SpanUpload(AppRun run, int assessment)
    {
        var upload = Assert.Single(run.Server.Store.Find("alice").insightUploads.Where(u => u.assessment == assessment));
        JsonArray trials = JsonNode.Parse(upload.json).AsArray();
        return (trials.Select(t => t["answerGiven"].AsArray().Select(a => (int)a).ToList()).ToList(), trials, upload.highestForward, upload.highestReverse);
    }

    const string BalanceControls = "click BalanceCanvas/Controls/";

    /// <summary>One balance stance: started with the pause button, then stopped with it when the timer shows the seconds held
    /// (30 stops by itself).</summary>
    static void HoldStance(AppRun run, int seconds, string leg)
    {
        Assert.True(AppRun.Find("BalanceCanvas/Controls/pauseButton").GetComponent<Button>().interactable);
        run.Type(BalanceControls + "pauseButton");
        if (seconds < 30)
        {
            Assert.True(run.RunUntil(() => Text("BalanceCanvas/Controls/timerTextObj") == seconds.ToString()));
            Animator avatar = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
            Assert.Equal(leg, avatar.CurrentStateName());
            run.Type(BalanceControls + "pauseButton");
        }
        Assert.True(run.RunUntil(() => AppRun.Find("BalanceCanvas/Controls/nextButton").GetComponent<Button>().interactable, 40));
    }

    /// <summary>Balance: the practice stance, then the four stances held for the given seconds (the last corrected up one second), each confirmed with Next.</summary>
    static void Balance(AppRun run, int[] holds)
    {
        ReadInstructions(run, "BalanceAssessment");
        Assert.Equal(4, Insight.currentScreenIndex);
        HoldStance(run, 2, "RightLeg");
        run.Type(BalanceControls + "nextButton");
        Assert.Equal(5, Insight.currentScreenIndex);
        for (int i = 0; i < holds.Length; i++)
        {
            HoldStance(run, holds[i], i % 2 == 0 ? "LeftLeg" : "RightLeg");
            if (i == holds.Length - 1) run.Type(BalanceControls + "increaseButton");
            run.Type(BalanceControls + "nextButton");
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded("BalanceAssessment")));
    }

    /// <summary>Junior memory: while the timer runs (short term) the six pictures show, named and pictured, and no answer choice
    /// does; at the question the twelve choices show instead, and the answer pictures are clicked by their names, then Submit.
    /// Returns the pictures picked.</summary>
    static List<string> JuniorMemory(AppRun run, string scene, Func<List<string>, List<string>, List<string>> pick)
    {
        ReadInstructions(run, scene);
        Assert.Equal(5, Insight.currentScreenIndex);
        var junior = AppRun.Find("JuniorMemoryCanvas").GetComponent<MemoryAssessmentJunior>();
        // The pictures the scene shows are the stimuli the question file names for this insight.
        var shown = junior.questionInfo.insightStimuliNeeded;
        static string Picture(string name) => "picrecall_" + name.ToLower();
        if (scene == "ShortTermMemoryAssessmentJunior")
        {
            Assert.True(run.RunUntil(() => junior.imageDisplayObj.activeInHierarchy));
            run.Run(5);
            Assert.True(junior.imageDisplayObj.activeInHierarchy);
            var pictures = junior.imageDisplayObj.GetComponentsInChildren<Image>();
            Assert.Equal(shown, pictures.Select(p => p.name));
            Assert.Equal(shown.Select(Picture), pictures.Select(p => p.sprite?.name));
            Assert.DoesNotContain(junior.answerStimuliDisplayObj, p => p.activeInHierarchy);
            Assert.False(junior.submitButtonObj.gameObject.activeInHierarchy);
        }
        Assert.True(run.RunUntil(() => junior.submitButtonObj.gameObject.activeInHierarchy));
        Assert.False(junior.imageDisplayObj.activeInHierarchy);
        GameObject panel = Assert.Single(junior.answerStimuliDisplayObj, p => p.activeInHierarchy);
        var choices = panel.GetComponentsInChildren<Button>().Select(b => b.name).ToList();
        Assert.Equal(junior.questionInfo.insightAnswerStimuliNeeded, choices);
        Assert.Equal(choices.Select(Picture), panel.GetComponentsInChildren<Button>().Select(b => b.GetComponent<Image>().sprite?.name));
        var picked = pick(shown, choices);
        foreach (string name in picked)
        {
            run.Type("click JuniorMemoryCanvas/" + panel.name + "/" + name);
            Assert.True(AppRun.Find("JuniorMemoryCanvas/" + panel.name + "/" + name + "/Tick").GetComponent<Toggle>().isOn);
        }
        run.Type("click JuniorMemoryCanvas/submitButtonObj");
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded(scene)));
        return picked;
    }

    /// <summary>A picture task (task switching, go/no-go): the practice trials answered right, the main ones right but every
    /// fourth wrong, each as answer(wrong) reads the screen (null: let the trial run out); begin pressed when it shows.
    /// Returns the answers given ("NG" for a trial left to run out).</summary>
    static List<string> PictureTask(AppRun run, string scene, string canvas, int assessment, Func<bool, string> answer)
    {
        ReadInstructions(run, scene);
        Assert.Equal(4, Insight.currentScreenIndex);
        string begin = "click " + canvas + "/beginButtonObj";
        run.Type(begin);
        run.Run(2 * AppRun.FrameSeconds);
        var given = new List<string>();
        int main = 0;
        while (Uploads(run, assessment).Count == 0)
        {
            if (GameObject.Find(canvas + "/beginButtonObj") != null) { run.Type(begin); run.Run(2 * AppRun.FrameSeconds); continue; }
            string trial = Text(canvas + "/trialNumber");
            string a = answer(Insight.currentScreenIndex == 5 && ++main % 4 == 0);
            if (a == null)
            {
                Assert.True(run.RunUntil(() => Text(canvas + "/trialNumber") != trial || Uploads(run, assessment).Count > 0, 6));
                given.Add("NG");
            }
            else
            {
                // Each answer has its button: dogButtonObj, catButtonObj, animalButtonObj, fruitButtonObj, largeButtonObj, smallButtonObj.
                run.Type("click " + canvas + "/" + a.ToLower() + "ButtonObj");
                given.Add(a);
            }
            run.Run(2 * AppRun.FrameSeconds);
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded(scene)));
        return given;
    }

    /// <summary>Task switching: a picture at the top asks animal or fruit, at the bottom large or small (its size).</summary>
    static string TaskSwitchingAnswer(bool wrong)
    {
        var task = AppRun.Find("TaskSwitchingCanvas").GetComponent<TaskSwitchingAssessment>();
        bool top = task.topImageObj.name != "Display";
        GameObject picture = top ? task.topImageObj : task.bottomImageObj;
        bool yes = top ? task.blockInfo.First(b => b.imageRef == picture.name).isAnimal == "1" : picture.transform.localScale.x > 0.5f;
        if (wrong) yes = !yes;
        return top ? (yes ? "Animal" : "Fruit") : (yes ? "Large" : "Small");
    }

    /// <summary>Go/no-go: a dog or a cat is tapped as such, the black cat is let run out.</summary>
    static string GoNoGoAnswer(bool wrong)
    {
        string picture = AppRun.Find("GoNoGoCanvas").GetComponent<GoNoGoAssessment>().topImageObj.GetComponent<Image>().sprite.name;
        if (picture == "blackcat") return wrong ? "Dog" : null;
        bool dog = picture.StartsWith("dog");
        return dog != wrong ? "Dog" : "Cat";
    }

    /// <summary>Reading: each word shown is answered with its picture (right in practice, every fifth wrong after), until it posts.</summary>
    static List<string> Reading(AppRun run)
    {
        ReadInstructions(run, "ReadingAssessment");
        Assert.Equal(4, Insight.currentScreenIndex);
        var reading = AppRun.Find("ReadingCanvas").GetComponent<ReadingAssessment>();
        const string begin = "click ReadingCanvas/beginButtonObj";
        // The five answer buttons, for groups 1 to 5.
        string[] buttons = { "topMiddleButton", "topLeftButton", "topRightButton", "bottomLeftButton", "bottomRightButton" };
        // A word is answered once the buttons take it (the last practice word stays a frame after they lock).
        bool Word() => reading.centerTextbox.activeInHierarchy && reading.topMiddleButton.interactable;
        run.Type(begin);
        var given = new List<string>();
        int main = 0;
        while (Uploads(run, 10).Count == 0)
        {
            Assert.True(run.RunUntil(() => Word() || GameObject.Find("ReadingCanvas/beginButtonObj") != null || Uploads(run, 10).Count > 0));
            if (Uploads(run, 10).Count > 0) break;
            // A key pressed before the next word shows gives no answer.
            if (!Word()) { run.Type(begin); run.Type("key Alpha1"); continue; }
            string word = reading.centerTextbox.GetComponent<TMP_Text>().text;
            int answer = int.Parse(reading.blockInfo.First(b => b.stimulus_word == word).correct_answer);
            if (Insight.currentScreenIndex == 5 && ++main % 5 == 0) answer = answer % 5 + 1;
            run.Type("click ReadingCanvas/" + buttons[answer - 1]);
            given.Add(answer.ToString());
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded("ReadingAssessment")));
        return given;
    }

    [Fact]
    public void AdultBatteryUploadsEachAssessmentsAnswersAndEndsOnOverview()
    {
        using var run = OpenInsight();
        ChooseDeviceAndStart(run);
        var stm = Memory(run, "ShortTermMemoryAssessment");
        var upload = Assert.Single(Uploads(run, 51));
        Assert.Equal(stm, upload["questionInfo"].AsArray().Select(q => (string)q["givenAnswer"]).ToList());

        NextAssessment(run, "AttentionAssessmentBaseGame");
        var attention = Attention(run);
        upload = Assert.Single(Uploads(run, 1));
        Assert.Equal(150, upload.AsArray().Count);
        Assert.Equal(attention, upload.AsArray().Select(t => (string)t["givenAnswer"]).ToList());

        // Level 2 passed on its first reverse trial, level 3 failed on both reverse trials.
        var pattern = new[] { true, false, true, true, true, false, false };
        NextAssessment(run, "DigitSpan");
        var digits = SpanTask(run, "DigitSpan", "DigitCanvas", 7, ListenForDigits, n => pattern[n]);
        var span = SpanUpload(run, 7);
        Assert.Equal(digits, span.answers);
        Assert.Equal(("3", "2"), (span.forward, span.reverse));

        NextAssessment(run, "CorsiBlocks");
        var blocks = SpanTask(run, "CorsiBlocks", "CorsiCanvas", 2, WatchBlocks, n => pattern[n]);
        span = SpanUpload(run, 2);
        Assert.Equal(blocks, span.answers);
        Assert.Equal(("3", "2"), (span.forward, span.reverse));

        NextAssessment(run, "BalanceAssessment");
        Balance(run, new[] { 30, 12, 5, 3 });
        upload = Assert.Single(Uploads(run, 4));
        Assert.Equal(new[] { "L O", "R O", "L C", "R C" }, upload.AsArray().Select(t => (string)t["leg"] + " " + (string)t["eyes"]));
        var held = upload.AsArray().Select(t => float.Parse((string)t["trialTime"], System.Globalization.CultureInfo.InvariantCulture)).ToList();
        Assert.Equal(30f, held[0]);
        Assert.InRange(held[1], 11.5f, 12.5f);
        Assert.InRange(held[2], 4.5f, 5.5f);
        Assert.InRange(held[3], 3.5f, 4.5f);

        NextAssessment(run, "LongTermMemoryAssessment");
        var ltm = Memory(run, "LongTermMemoryAssessment");
        upload = Assert.Single(Uploads(run, 52));
        Assert.Equal(ltm, upload["questionInfo"].AsArray().Select(q => (string)q["givenAnswer"]).ToList());

        NextAssessment(run, "SelfAssessment");
        var ratings = new[] { 6, 1, 3, 4, 2, 5 };
        SelfAssessmentAnswers(run, ratings);
        upload = Assert.Single(Uploads(run, 3));
        var questions = run.Server.Store.Data.selfAssessmentQuestions;
        Assert.Equal(questions.Select((q, i) => q.SAuid + "=" + (ratings[i] - 1)), upload.AsArray().Select(a => (string)a["SAuid"] + "=" + (string)a["score"]));

        // The complete page's Next after the last assessment finishes the insight and opens the results.
        run.Type("click InsightCompletePage/nextButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Overview") && !AppRun.SceneLoaded("InsightIntro_Screen")));
        var account = run.Server.Store.Find("alice");
        Assert.Equal(7, account.insightUploads.Count);
        Assert.Equal((1, 1), (account.profile.currentInsightNumber, account.profile.currentInsightNumberVanity));
        var general = Assert.Single(JsonNode.Parse(account.profile.generalInformation).AsArray());
        Assert.Equal(("1", "2"), ((string)general["device"], (string)general["input"]));
        Assert.Empty(account.insightStates);
        Assert.Empty(InsightErrors);
    }

    [Fact]
    public void JuniorBatteryUploadsEachAssessmentsAnswersAndEndsOnOverview()
    {
        using var run = OpenInsight("5");
        ChooseDeviceAndStart(run);
        Assert.Equal(new[] { "ShortTermMemoryAssessmentJunior", "TaskSwitchingAssessment", "GoNoGoAssessment", "DigitSpan", "CorsiBlocks", "BalanceAssessment",
            "LongTermMemoryAssessmentJunior", "ReadingAssessment", "SelfAssessment" }, InsightManager.BuildSpecific_GetInsightSceneNames());

        // Four of the six pictures shown and two that were not.
        var picked = JuniorMemory(run, "ShortTermMemoryAssessmentJunior", (pictures, choices) => pictures.Take(4).Concat(choices.Except(pictures).Take(2)).ToList());
        var memory = Assert.Single(Uploads(run, 121))["questionInfo"];
        Assert.Equal(picked, memory["givenAnswers"].AsArray().Select(a => (string)a));
        Assert.Equal("3", (string)memory["numberCorrect"]);

        NextAssessment(run, "TaskSwitchingAssessment");
        var switching = PictureTask(run, "TaskSwitchingAssessment", "TaskSwitchingCanvas", 8, TaskSwitchingAnswer);
        Assert.Equal(switching, Assert.Single(Uploads(run, 8)).AsArray().Select(t => (string)t["givenAnswer"]));

        NextAssessment(run, "GoNoGoAssessment");
        var goNoGo = PictureTask(run, "GoNoGoAssessment", "GoNoGoCanvas", 9, GoNoGoAnswer);
        Assert.Equal(goNoGo, Assert.Single(Uploads(run, 9)).AsArray().Select(t => (string)t["givenAnswer"]));

        // Junior span tasks are reverse only: level 2 passed on its second trial, level 3 failed twice.
        var pattern = new[] { false, true, false, false };
        NextAssessment(run, "DigitSpan");
        var digits = SpanTask(run, "DigitSpan", "DigitCanvas", 7, ListenForDigits, n => pattern[n], allReverse: true);
        var span = SpanUpload(run, 7);
        Assert.Equal(digits, span.answers);
        Assert.Equal(("0", "2"), (span.forward, span.reverse));

        NextAssessment(run, "CorsiBlocks");
        var blocks = SpanTask(run, "CorsiBlocks", "CorsiCanvas", 2, WatchBlocks, n => pattern[n], allReverse: true);
        span = SpanUpload(run, 2);
        Assert.Equal(blocks, span.answers);
        Assert.Equal(("0", "2"), (span.forward, span.reverse));

        NextAssessment(run, "BalanceAssessment");
        Balance(run, new[] { 30, 30, 8, 6 });
        Assert.Single(Uploads(run, 4));

        // Every picture given: the six shown and six that were not.
        NextAssessment(run, "LongTermMemoryAssessmentJunior");
        picked = JuniorMemory(run, "LongTermMemoryAssessmentJunior", (pictures, choices) => choices);
        memory = Assert.Single(Uploads(run, 122))["questionInfo"];
        Assert.Equal(picked, memory["givenAnswers"].AsArray().Select(a => (string)a));
        Assert.Equal("3", (string)memory["numberCorrect"]);

        NextAssessment(run, "ReadingAssessment");
        var reading = Reading(run);
        Assert.Equal(reading, Assert.Single(Uploads(run, 10))["captureData"].AsArray().Select(t => (string)t["given_answer"]));

        NextAssessment(run, "SelfAssessment");
        SelfAssessmentAnswers(run, new[] { 1, 2, 3, 4, 5, 6 });
        Assert.Single(Uploads(run, 3));

        run.Type("click InsightCompletePage/nextButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Overview") && !AppRun.SceneLoaded("InsightIntro_Screen")));
        Assert.Equal(9, run.Server.Store.Find("alice").insightUploads.Count);
        Assert.Empty(InsightErrors);
    }

    /// <summary>The Corsi and digit-span level rules: a level passes on a right reverse trial (first or second), forward trials
    /// never end the run, two wrong reverse trials at a level end it, and the highest spans are those of the last right trial
    /// while that direction has not failed at its level.</summary>
    [Theory]
    // Every trial right: each level shows S1, S2, R1 and the run ends past the top level (Corsi 8, digit span 12).
    [InlineData("CorsiBlocks", 2, "", 21, "8", "8")]
    [InlineData("DigitSpan", 7, "", 33, "12", "12")]
    // Level 2's first reverse wrong, its second right; level 3's second forward and both reverse wrong.
    [InlineData("DigitSpan", 7, "11011000", 8, "3", "2")]
    // Level 2 failed at once on both reverse trials after right forward trials.
    [InlineData("DigitSpan", 7, "1100", 4, "2", "0")]
    public void SpanTaskLevelsFollowTheAnswers(string scene, int assessment, string rightOrWrong, int mainTrials, string forward, string reverse)
    {
        int[] before = scene == "CorsiBlocks" ? new[] { 51, 1, 7 } : new[] { 51, 1 };
        using var run = OpenInsight("3", null, before);
        ChooseDeviceAndStart(run);
        Assert.True(AppRun.SceneLoaded(scene));
        string canvas = scene == "CorsiBlocks" ? "CorsiCanvas" : "DigitCanvas";
        Func<Func<List<int>>> watch = scene == "CorsiBlocks" ? WatchBlocks : ListenForDigits;
        var given = SpanTask(run, scene, canvas, assessment, watch, n => n >= rightOrWrong.Length || rightOrWrong[n] == '1');
        var span = SpanUpload(run, assessment);
        Assert.Equal(given, span.answers);
        Assert.Equal(2 + mainTrials, given.Count);
        Assert.Equal((forward, reverse), (span.forward, span.reverse));
        Assert.Equal(given.Select((g, i) => i < 2 || i - 2 >= rightOrWrong.Length || rightOrWrong[i - 2] == '1' ? "1" : "0"), span.trials.Select(t => (string)t["isCorrect"]));
    }

    /// <summary>Junior picture memory scores the pictures picked that were shown less half (rounded down) of those that were
    /// not, kept within 0 to 6.</summary>
    [Theory]
    [InlineData(1, 4, "0")]
    public void JuniorMemoryScoreIsClamped(int shownPicked, int notShownPicked, string numberCorrect)
    {
        using var run = OpenInsight("5");
        ChooseDeviceAndStart(run);
        var picked = JuniorMemory(run, "ShortTermMemoryAssessmentJunior", (pictures, choices) => pictures.Take(shownPicked).Concat(choices.Except(pictures).Take(notShownPicked)).ToList());
        var memory = Assert.Single(Uploads(run, 121))["questionInfo"];
        Assert.Equal(picked, memory["givenAnswers"].AsArray().Select(a => (string)a));
        Assert.Equal(numberCorrect, (string)memory["numberCorrect"]);
    }

    /// <summary>Each app type's list, as the app builds it and the server's sanity number indexes it: after the long-term memory
    /// comes reading for youth and junior members on their first insight, else the self-assessment.</summary>
    [Theory]
    [InlineData("3", 0, new[] { 51, 1, 7, 2, 4, 52 }, "SelfAssessment")]
    [InlineData("4", 0, new[] { 51, 1, 7, 2, 4, 52 }, "ReadingAssessment")]
    [InlineData("4", 1, new[] { 51, 1, 7, 2, 4, 52 }, "SelfAssessment")]
    [InlineData("5", 0, new[] { 121, 8, 9, 7, 2, 4, 122 }, "ReadingAssessment")]
    [InlineData("5", 1, new[] { 121, 8, 9, 7, 2, 4, 122 }, "SelfAssessment")]
    public void ReadingComesOnlyOnAYoungMembersFirstInsight(string appType, int insightNumber, int[] uploaded, string next)
    {
        using var run = OpenInsight(appType, a => a.profile.currentInsightNumber = a.profile.currentInsightNumberVanity = insightNumber, uploaded);
        ChooseDeviceAndStart(run);
        Assert.True(AppRun.SceneLoaded(next));
        Assert.Equal(uploaded.Length, Insight.currentInsightIndex);
        Assert.Empty(InsightErrors);
    }

    /// <summary>A member who left an insight part way resumes where the server's sanity number says: on the saved assessment's
    /// brain-skills page, on the next assessment when the saved one was uploaded, and on the self-assessment again when it was
    /// the last (it has no practice to resume).</summary>
    [Theory]
    [InlineData("2", "1", new[] { 51 }, "AttentionAssessmentBaseGame", 1)]
    [InlineData("6", "0", new[] { 51 }, "AttentionAssessmentBaseGame", 1)]
    [InlineData("6", "6", new[] { 51, 1, 7, 2, 4, 52, 3 }, "SelfAssessment", 6)]
    public void ResumesWhereTheMemberLeftOff(string screen, string assessment, int[] uploaded, string scene, int index)
    {
        using var run = OpenInsight("3", a => a.insightStates["0"] = new StandIn.InsightPlace { currentScreen = screen, currentAssessment = assessment }, uploaded);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(scene) && Insight.currentScreenIndex == 2 && !Insight.loadingPanelObj.activeSelf));
        Assert.Equal(index, Insight.currentInsightIndex);
        Assert.Equal(Enumerable.Range(0, 9).Select(i => i <= index), Insight.insightNumberObjects.Select(n => n.activeSelf));
        var place = run.Server.Store.Find("alice").insightStates["0"];
        Assert.Equal(("2", index.ToString()), (place.currentScreen, place.currentAssessment));
        Assert.Empty(InsightErrors);
    }

    /// <summary>Leaving: the popup pauses the insight (time stopped) until closed; ending the insight from it, or quitting after
    /// an error, goes back to the dashboard (the onboarding checklist during the tutorial) with time running and nothing posted.</summary>
    [Theory]
    [InlineData("0", "click LeavingPopupPanel/leaveButton", "HomeScreen")]
    [InlineData("2", "click LeavingPopupPanel/leaveButton", "OnboardingChecklist")]
    [InlineData("0", "call " + Manager + "QuitInsightFromError", "HomeScreen")]
    [InlineData("2", "call " + Manager + "QuitInsightFromError", "OnboardingChecklist")]
    public void LeavingTheInsightGoesBackToTheDashboard(string tutorialStep, string leave, string dashboard)
    {
        using var run = OpenInsight("3", a => a.profile.tutorialStep = tutorialStep);
        ChooseDeviceAndStart(run);
        run.Type("click LeaveButton");
        Assert.True(run.RunUntil(() => GameObject.Find("LeavingCanvas/LeavingPopupPanel") != null));
        Assert.Equal(0f, Time.timeScale);
        run.Type("click LeavingPopupPanel/closeButton");
        Assert.True(run.RunUntil(() => !AppRun.SceneLoaded("LeaveInsightPopup")));
        Assert.Equal(1f, Time.timeScale);

        run.Type("click LeaveButton");
        Assert.True(run.RunUntil(() => GameObject.Find("LeavingCanvas/LeavingPopupPanel") != null));
        if (leave.Contains("QuitInsightFromError")) run.Type("click LeavingPopupPanel/closeButton");
        run.Type(leave);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(dashboard) && !AppRun.SceneLoaded("InsightIntro_Screen") && !AppRun.SceneLoaded("ShortTermMemoryAssessment")
            && !AppRun.SceneLoaded("LeaveInsightPopup")));
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(run.Server.Store.Find("alice").insightUploads);
    }

    /// <summary>The simplified flow passes the device page with its fixed codes and asks the self-assessment alone; the finished
    /// insight opens the results, or the onboarding checklist (at its next step) during the tutorial.</summary>
    [Theory]
    [InlineData("0", "Overview", "0")]
    [InlineData("2", "OnboardingChecklist", "3")]
    public void SimplifiedInsightIsTheSelfAssessmentAlone(string tutorialStep, string results, string nextTutorialStep)
    {
        using var run = OpenInsight("3", a => { a.simplifiedInsightRequired = true; a.profile.tutorialStep = tutorialStep; });
        Assert.Equal(new[] { "SelfAssessment" }, InsightManager.BuildSpecific_GetInsightSceneNames());
        run.Type("click WelcomePage/nextButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("SelfAssessment") && Insight.currentScreenIndex == 5));
        for (int page = 0; page < 2; page++)
        {
            for (int q = 1; q <= 3; q++) run.Type("click SelfCanvas/QuestionArea/Question" + q + "/" + (q + page + 1));
            run.Type("click SelfCanvas/nextButtonObj");
        }
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(results) && !AppRun.SceneLoaded("InsightIntro_Screen")));
        var account = run.Server.Store.Find("alice");
        var upload = Assert.Single(account.insightUploads);
        Assert.Equal(3, upload.assessment);
        Assert.Equal(new[] { "1", "2", "3", "2", "3", "4" }, JsonNode.Parse(upload.json).AsArray().Select(a => (string)a["score"]));
        Assert.Equal(("4", "3"), (account.profile.previousDevice, account.profile.previousInput));
        Assert.Equal((1, nextTutorialStep), (account.profile.currentInsightNumberVanity, account.profile.tutorialStep));
    }

    /// <summary>The debug skip button of an assessment (a debug build's) posts the bundled fake answers (src/Resources/Test/Insight)
    /// in the assessment's own upload shape, one entry per trial, and the insight moves on to the complete page.</summary>
    [Theory]
    [InlineData("3", new int[0], "ShortTermMemoryAssessment", "MemoryCanvas/skipAllAssessmentButton", 51, 10)]
    [InlineData("3", new[] { 51 }, "AttentionAssessmentBaseGame", "AttentionCanvas/skipAllAssessmentButton", 1, 150)]
    [InlineData("3", new[] { 51, 1 }, "DigitSpan", "DigitCanvas/skipAllAssessmentButton", 7, 46)]
    [InlineData("3", new[] { 51, 1, 7 }, "CorsiBlocks", "CorsiCanvas/skipAllAssessmentButton", 2, 30)]
    [InlineData("3", new[] { 51, 1, 7, 2 }, "BalanceAssessment", "BalanceCanvas/Controls/skipAllAssessmentButton", 4, 4)]
    [InlineData("3", new[] { 51, 1, 7, 2, 4 }, "LongTermMemoryAssessment", "MemoryCanvas/skipAllAssessmentButton", 52, 10)]
    [InlineData("3", new[] { 51, 1, 7, 2, 4, 52 }, "SelfAssessment", "SelfCanvas/skipAllAssessmentButton", 3, 6)]
    [InlineData("5", new[] { 121 }, "TaskSwitchingAssessment", "TaskSwitchingCanvas/skipAllAssessmentButton", 8, 72)]
    [InlineData("5", new[] { 121, 8 }, "GoNoGoAssessment", "GoNoGoCanvas/skipAllAssessmentButton", 9, 92)]
    public void DebugSkipPostsTheBundledFakeAnswers(string appType, int[] uploaded, string scene, string skipButton, int assessment, int entries)
    {
        using var run = OpenInsight(true, appType, null, uploaded);
        ChooseDeviceAndStart(run);
        ReadInstructions(run, scene);
        // The short-term memory task shows its button once its count-down is over.
        Assert.True(run.RunUntil(() => AppRun.Find(skipButton).activeInHierarchy));
        run.Type("click " + skipButton);
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6 && !AppRun.SceneLoaded(scene)));
        var upload = Assert.Single(run.Server.Store.Find("alice").insightUploads, u => u.assessment == assessment);
        JsonNode json = JsonNode.Parse(upload.json);
        Assert.Equal(entries, (json is JsonObject o ? o["questionInfo"] : json).AsArray().Count);
        Assert.Empty(InsightErrors);
    }

    /// <summary>On a later insight the self-assessment marks each question's previous rating.</summary>
    [Fact]
    public void SelfAssessmentMarksEachQuestionsPreviousRating()
    {
        var previous = new[] { 5, 0, 2, 3, 1, 4 };
        string answers = System.Text.Json.JsonSerializer.Serialize(new StandIn.ServerData().selfAssessmentQuestions.Select((q, i) => new { q.SAuid, score = previous[i].ToString() }));
        using var run = OpenInsight("3", a =>
        {
            a.profile.currentInsightNumber = a.profile.currentInsightNumberVanity = 1;
            a.insightUploads.Add(new StandIn.InsightUpload { insightNumber = 0, assessment = 3, json = answers });
        }, 51, 1, 7, 2, 4, 52);
        ChooseDeviceAndStart(run);
        ReadInstructions(run, "SelfAssessment");
        for (int page = 0; page < 2; page++)
        {
            for (int q = 0; q < 3; q++)
            {
                var marked = Enumerable.Range(1, 6).Where(r => GameObject.Find("SelfCanvas/QuestionArea/Question" + (q + 1) + "/" + r + "/Watermark") != null);
                Assert.Equal(new[] { previous[page * 3 + q] + 1 }, marked);
                run.Type("click SelfCanvas/QuestionArea/Question" + (q + 1) + "/1");
            }
            run.Type("click SelfCanvas/nextButtonObj");
        }
        Assert.True(run.RunUntil(() => Insight.currentScreenIndex == 6));
        Assert.Empty(InsightErrors);
    }

    /// <summary>Played alone, as in the editor, with no member logged in: the self-assessment opens its debug listener.</summary>
    [Fact]
    public void SelfAssessmentPlayedAloneStartsWithoutAMember()
    {
        using var run = new AppRun(withServer: false, startScene: "SelfAssessment");
        run.Run(1);
        Assert.True(AppRun.Find("SelfCanvas/debugListener").activeSelf);
        Assert.Empty(UnityEngine.StandIn.Player.Errors);
    }
}
