/*
 * Tests the onboarding checklist, the welcome video, the lockout of unpaid free-insight accounts
 * and avatar personalisation, each from a fresh login. LogInAt seeds the account at a chosen
 * tutorial step with optional edits, payment and debug build, logs in and hands back the run,
 * which each test disposes with using. Predicates such as ChecklistShown and PersonalisationShown
 * wait for a screen that is loaded, alone and done loading, so the clicks that follow reach ready
 * buttons. Outcomes are read from the server's store, such as the tutorial step or the saved
 * personalisation, and from the app's static MCP data and scene objects.
 */
using System;
using System.Linq;
using System.Text.Json;
using TMPro;
using UnityEngine;
using Xunit;

public class OnboardingPersonalisationTests
{
    /// <summary>
    /// The edit runs after the tutorial step is set, so it may change anything including the step,
    /// and MarkPaid comes after both. beforeBoot sets the debug build before the app starts, so the
    /// app boots already as a debug build. The caller owns the returned run and must dispose it.
    /// </summary>
    static AppRun LogInAt(string tutorialStep, Action<StandIn.Account> edit = null, bool paid = false, bool debugBuild = false)
    {
        var run = new AppRun(seed: store =>
        {
            store.AddAccount("alice", "secret");
            store.Edit("alice", a => { a.profile.tutorialStep = tutorialStep; edit?.Invoke(a); });
            if (paid) store.MarkPaid("alice");
        }, beforeBoot: () => { if (debugBuild) MCP.appBuild = MCP.AppBuild.Debug; });
        run.LogIn("alice", "secret");
        return run;
    }

    /// <summary>
    /// These values together, with no payment, give the locked-out free-insight case the tests
    /// below meet; the next course starting tomorrow is the one that proceeding later makes
    /// current.
    /// </summary>
    static void FreeInsight(StandIn.Account a)
    {
        a.accountType = "free_insight";
        a.currentCourse.productGuid = "6";
        a.nextCourse = new StandIn.Course { id = "next", name = "Next course", startDate = DateTime.Today.AddDays(1) };
    }

    /// <summary>The checklist has its profile and has finished turning its items over.</summary>
    static bool ChecklistShown() => AppRun.SceneLoaded("OnboardingChecklist") && !AppRun.SceneLoaded("NewVideoPlayer")
        && GameObject.Find("loadingPopup") == null && GameObject.Find("nextButton") != null && GameObject.Find("checklistPanel") != null;

    /// <summary>
    /// Requires the lockout panel on the checklist scene with the login screen already gone.
    /// </summary>
    static bool LockedOut() => AppRun.SceneLoaded("OnboardingChecklist") && !AppRun.SceneLoaded("Login_Screen") && GameObject.Find("lockoutPanel") != null;

    /// <summary>
    /// Items are numbered from 1 under checklistPanel, and the path starts at Main Camera.
    /// </summary>
    static string Status(int item) => AppRun.Find("Main Camera/checklistPanel/Item" + item + "/StatusText").GetComponent<TextMeshProUGUI>().text;

    static bool PersonalisationShown() => AppRun.SceneLoaded("AvatarPersonalisation") && !AppRun.SceneLoaded("HomeScreen") && GameObject.Find("loadingPopup") == null;

    static void OpenPersonalisation(AppRun run)
    {
        // The dashboard's buttons answer once it has its data.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && UnityEngine.Object.FindObjectOfType<TopButtons>()?.isInit == true));
        run.Type("click personaliseButton");
        Assert.True(run.RunUntil(PersonalisationShown));
    }

    /// <summary>
    /// Transform.Find looks among the children of the avatar's first child by name; a part that is
    /// not there gives null, and the use that follows throws.
    /// </summary>
    static Transform AvatarPart(string name) => AvatarController.Instance.currentAvatar.transform.GetChild(0).Find(name);

    [Fact]
    public void FinishingTheWelcomeVideoMovesTheTutorialStepOnTheServer()
    {
        using var run = LogInAt("1");
        Assert.True(run.RunUntil(ChecklistShown));
        // At step 1 the first item shows the status02 text.
        Assert.Equal(MCP.Text("onboarding_checklist_status02"), Status(1));

        run.Type("click nextButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("NewVideoPlayer") && !AppRun.SceneLoaded("OnboardingChecklist")));
        // The first viewing has no skip button.
        Assert.Null(GameObject.Find("skipButton"));
        // The step is still 1 while the video plays; it moves only once the clip has ended.
        Assert.Equal("1", run.Server.Store.Find("alice").profile.tutorialStep);

        Assert.True(run.RunUntil(ChecklistShown));
        // Back on the checklist, the server has step 2 and the first item has turned to the
        // status01 text.
        Assert.Equal("2", run.Server.Store.Find("alice").profile.tutorialStep);
        Assert.Equal(MCP.Text("onboarding_checklist_status01"), Status(1));
    }

    [Fact]
    public void RewatchingTheVideoCanBeSkippedAndLeavesTheStep()
    {
        using var run = LogInAt("2");
        Assert.True(run.RunUntil(ChecklistShown));
        // At step 2 the video is opened again from its play button, and this time it offers a skip
        // button.
        run.Type("click videoPlayButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("NewVideoPlayer") && !AppRun.SceneLoaded("OnboardingChecklist") && GameObject.Find("skipButton") != null));
        // A press on the video shows its controls; pausing stops the clip where it is.
        var video = UnityEngine.Object.FindObjectOfType<NewVideoPlayerController>().videoPlayer;
        Assert.True(run.RunUntil(() => video.isPlaying));
        run.Type("click toggleControlsButton");
        run.Type("click playPauseButton");
        // The pause takes effect at once, with no frame passed.
        Assert.False(video.isPlaying);
        run.Type("click skipButton");
        // Before the clip (5 seconds) could have ended by itself.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("OnboardingChecklist") && !AppRun.SceneLoaded("NewVideoPlayer"), 3));
        Assert.True(run.RunUntil(ChecklistShown));
        // Skipping a rewatch leaves the step at 2.
        Assert.Equal("2", run.Server.Store.Find("alice").profile.tutorialStep);
    }

    [Theory]
    [InlineData("1", false, false, "TTTT")]
    [InlineData("2", true, false, "DTLL")]
    [InlineData("3", true, true, "DDTT")]
    public void ChecklistTicksTheStepsDoneAndLocksLaterOnesForUnpaidFreeInsight(string step, bool freeInsight, bool paid, string statuses)
    {
        // The edit applies FreeInsight only on rows that ask for it.
        using var run = LogInAt(step, a => { if (freeInsight) FreeInsight(a); }, paid);
        Assert.True(run.RunUntil(ChecklistShown));
        // Each letter picks a status text: D gives status01, T gives status02 and any other letter
        // gives status03.
        string Text(char s) => MCP.Text(s == 'D' ? "onboarding_checklist_status01" : s == 'T' ? "onboarding_checklist_status02" : "onboarding_checklist_status03");
        // Compares the four items in order; for step 2 unpaid free insight, DTLL expects status01,
        // status02, status03, status03.
        Assert.Equal(statuses.Select(Text), Enumerable.Range(1, 4).Select(Status));
    }

    [Fact]
    public void UnpaidFreeInsightIsLockedOutUntilPaidThenStartsItsNextCourse()
    {
        using var run = LogInAt("3", FreeInsight);
        Assert.True(run.RunUntil(LockedOut));
        // The lockout shows in place of the checklist panel.
        Assert.Null(GameObject.Find("checklistPanel"));
        run.Type("click nextButton");
        // Next is clicked and 25 frames pass, yet neither the results scene nor a payment popup
        // appears.
        run.Run(25);
        Assert.False(AppRun.SceneLoaded("Overview"));
        Assert.Null(GameObject.Find("paymentRecievedPopup"));

        // Payment is recorded on the server while the app sits on the lockout, so the popup can
        // only come from the app asking the server again; the wait for it is capped at 11.
        run.Server.Store.MarkPaid("alice");
        Assert.True(run.RunUntil(() => GameObject.Find("paymentRecievedPopup") != null, 11));
        run.Type("click popupDismissButton");
        // After the popup is dismissed, the proceed panel shows and the signup panel is gone.
        Assert.NotNull(GameObject.Find("lockoutProceedPanel"));
        Assert.Null(GameObject.Find("lockoutSignupPanel"));

        run.Type("click proceedButton");
        Assert.True(run.RunUntil(ChecklistShown));
        // Proceeding made the next course current on the server, and the app's current course is
        // no longer of the free-insight product type.
        Assert.Equal("next", run.Server.Store.Find("alice").currentCourse.id);
        Assert.NotEqual(MCP.ProductType.FREE_INSIGHT, MCP.userInfo.currentCourseInfo.GetProductType());
    }

    /// <summary>
    /// Rows: step 2 opens the insight intro; step 3 opens the results with the results tutorial
    /// running; step 4 opens the results without it.
    /// </summary>
    [Theory]
    [InlineData("2", "InsightIntro_Screen", false)]
    [InlineData("3", "Overview", true)]
    [InlineData("4", "Overview", false)]
    public void NextOpensTheScreenOfTheStep(string step, string scene, bool resultsTutorial)
    {
        using var run = LogInAt(step);
        Assert.True(run.RunUntil(ChecklistShown));
        run.Type("click nextButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(scene)));
        Assert.Equal(resultsTutorial, MCP.insightResultTutorialRunning);
    }

    [Theory]
    [InlineData("onlineReportButton", "freeInsightinsightPDFReportURL")]
    [InlineData("moreInfoButton", "freeInsightLockoutMoreInfoURL")]
    [InlineData("signUpButton", "freeInsightLockoutSignupURL")]
    public void LockoutLinksOpenTheMembersPageForTheAppType(string button, string link)
    {
        using var run = LogInAt("3", FreeInsight);
        Assert.True(run.RunUntil(LockedOut));
        run.Type("click " + button);
        // The expected address is the portal address, the row's page, "/3?member=" and the
        // member's guid; OpenedURLs.Last() is the address opened most recently.
        Assert.Equal(MCP.portalSiteURL + link + "/3?member=" + run.Server.Store.Find("alice").guid, Application.OpenedURLs.Last());
    }

    [Fact]
    public void PersonalisationSavedIsStoredOnTheServerAndComesBackOnTheNextLogin()
    {
        // The saved look is carried from the first run to the second as JSON.
        string stored;
        using (var run = LogInAt("0"))
        {
            OpenPersonalisation(run);
            run.Type("click styleNextButton");
            // The first style step swaps the avatar model, so the wait checks the clone's name.
            Assert.True(run.RunUntil(() => PersonalisationShown() && AvatarController.Instance.currentAvatar.name == "ClothedFemaleAvatarV1(Clone)"));
            Assert.Equal("Female", AppRun.Find("Main Camera/styleText").GetComponent<TextMeshProUGUI>().text);
            // Moves the target area on to the hair, the second entry of the saved list below, then
            // picks its next style, palette slot 2 and slider 0.75.
            run.Type("click targetAreaNextButton");
            run.Type("click styleNextButton");
            run.Type("click colourPalette/Slot2");
            run.Type("set \"Main Camera/slider\" 0.75");
            run.Type("click beachButton");
            // The beach button shows the TropicalIsland2 environment at once.
            Assert.True(AppRun.Find("Environments/TropicalIsland2").activeSelf);
            run.Type("click saveButton");
            Assert.NotNull(GameObject.Find("savePopup"));
            run.Type("click savePopup/confirmSaveButton");
            // The stored data is read only after the loading popup has closed.
            Assert.True(run.RunUntil(() => GameObject.Find("loadingPopup") == null));

            var saved = run.Server.Store.Find("alice").personalisation;
            Assert.Equal("beach", saved.environmentType);
            Assert.Equal(1, saved.avatarPersonalisation[0].style);
            var hair = saved.avatarPersonalisation[1];
            Assert.Equal((1, 2, 0.75f), (hair.style, hair.colourPaletteID, hair.sliderValue));
            // Palette slot 2 is (0.15, 0.35, 0.75); 0.75 on the slider goes half way to white.
            Assert.Equal(new[] { 147, 172, 223 }, hair.colourValues);
            // IncludeFields is needed because System.Text.Json skips public fields by default;
            // deserialising below hands the second run its own copy.
            stored = JsonSerializer.Serialize(saved, new JsonSerializerOptions { IncludeFields = true });
        }

        // The second run seeds the account with the saved look, so the app must rebuild it at
        // login.
        using (var run = LogInAt("0", a => a.personalisation = JsonSerializer.Deserialize<StandIn.Personalisation>(stored, new JsonSerializerOptions { IncludeFields = true })))
        {
            Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
            Assert.Equal("beach", MCP.appPersonalisationData.environmentType);
            Assert.Equal("ClothedFemaleAvatarV1(Clone)", AvatarController.Instance.currentAvatar.name);
            Transform bob = AvatarPart("AvatarHair_Bob");
            Assert.True(bob.gameObject.activeSelf);
            Assert.False(AvatarPart("AvatarHair_Long").gameObject.activeSelf);
            // The bob hair's first material shows the stored bytes divided by 255.
            Assert.Equal(new Color(147 / 255f, 172 / 255f, 223 / 255f), bob.GetComponent<SkinnedMeshRenderer>().materials[0].color);
        }
    }

    [Fact]
    public void UndoPutsBackTheSavedLookWithoutPosting()
    {
        using var run = LogInAt("0");
        OpenPersonalisation(run);
        // The look's dataGUID before any change; finding the same one after undo shows nothing was
        // posted.
        string guid = run.Server.Store.Find("alice").personalisation.dataGUID;
        // Two steps back reach the bottoms, whose next style is leggings, and the sport
        // environment is chosen with them.
        run.Type("click targetAreaPrevButton");
        run.Type("click targetAreaPrevButton");
        run.Type("click styleNextButton");
        run.Type("click sportButton");
        Assert.True(AvatarPart("AvatarBottoms_Leggings").gameObject.activeSelf);
        Assert.Equal("Leggings", AppRun.Find("Main Camera/styleText").GetComponent<TextMeshProUGUI>().text);
        Assert.True(AppRun.Find("Environments/Sport2").activeSelf);

        // Undo asks first; confirming brings back the shorts and the ZenGarden environment.
        run.Type("click undoButton");
        Assert.NotNull(GameObject.Find("undoPopup"));
        run.Type("click undoPopup/confirmUndoButton");
        Assert.True(run.RunUntil(PersonalisationShown));
        Assert.True(AvatarPart("AvatarBottoms_Shorts").gameObject.activeSelf);
        Assert.False(AvatarPart("AvatarBottoms_Leggings").gameObject.activeSelf);
        Assert.True(AppRun.Find("Environments/ZenGarden").activeSelf);
        Assert.False(AppRun.Find("Environments/Sport2").activeSelf);
        Assert.Equal(guid, run.Server.Store.Find("alice").personalisation.dataGUID);
    }

    /// <summary>
    /// Rows: confirming the save keeps sport, while dismissing drops it and zen stays, both on the
    /// server and in the app.
    /// </summary>
    [Theory]
    [InlineData("confirmSaveButton", "sport")]
    [InlineData("dismissButton", "zen")]
    public void LeavingWithUnsavedChangesAsksThenSavesOrDropsThem(string answer, string environmentAfter)
    {
        using var run = LogInAt("0");
        OpenPersonalisation(run);
        run.Type("click sportButton");
        // Leaving with an unsaved change opens the save popup and keeps the personalisation scene.
        run.Type("click back");
        Assert.NotNull(GameObject.Find("savePopup"));
        Assert.True(AppRun.SceneLoaded("AvatarPersonalisation"));

        run.Type("click savePopup/" + answer);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("AvatarPersonalisation")));
        Assert.Equal(environmentAfter, run.Server.Store.Find("alice").personalisation.environmentType);
        Assert.Equal(environmentAfter, MCP.appPersonalisationData.environmentType);
    }

    [Fact]
    public void DebugSlidersColourTheChosenAreaOfTheAvatar()
    {
        // The debug build's menu on the dashboard opens it.
        using var run = LogInAt("0", debugBuild: true);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
        run.Type("click debugMenuButton");
        run.Type("click debugMenu/avatarPersonalisationButton");
        // Waits for the debug scene with an active current avatar whose index is one of those the
        // test accepts.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("DebugAvatarPersonalisation")
            && new[] { 1, 2, 5, 6, 7 }.Contains(AvatarController.Instance.GetCurrentAvatarIndex()) && AvatarController.Instance.currentAvatar.activeSelf));
        // Avatar 7 is a character-creator rig whose meshes the missing asset does not hold; the next one is not.
        if (AvatarController.Instance.GetCurrentAvatarIndex() == 7)
        {
            run.Type("click changeAvatarButton");
            Assert.True(run.RunUntil(() => AvatarController.Instance.GetCurrentAvatarIndex() == 1 && AvatarController.Instance.currentAvatar.activeSelf));
        }

        // Target 1 is the area whose tops mesh takes the colour; red is set by its slider and blue
        // by its text field.
        run.Type("set colourTargetDropdown 1");
        run.Type("set redColour 200");
        run.Type("set blueColourValueInputField 51");
        // The red text field follows the slider.
        Assert.Equal("200", AppRun.Find("redColourValueInputField").GetComponent<TMP_InputField>().text);

        Transform meshes = AvatarPart("Female01:Meshes_GRP");
        // Green stays 0, and the hair mesh keeps another colour, so only the chosen area changed.
        Assert.Equal(new Color(200 / 255f, 0, 51 / 255f), meshes.Find("Female01:Mesh_Tops").GetComponent<SkinnedMeshRenderer>().materials[0].color);
        Assert.NotEqual(new Color(200 / 255f, 0, 51 / 255f), meshes.Find("Female01:Mesh_Hair").GetComponent<SkinnedMeshRenderer>().materials[0].color);
    }
}
