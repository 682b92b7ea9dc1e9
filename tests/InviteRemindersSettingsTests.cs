/*
 * End-to-end tests of the dashboard's invite form, support popup, reminders popup and settings
 * screen, driven through AppRun. Each test seeds the server store with the account "alice" and
 * boots the app. It logs in, waits for the dashboard and then types device lines ("click path",
 * "set path value", "call object handler"), stepping the app until a condition holds. Helpers open
 * each screen through the dashboard's side menu. Assertions read both the scene's objects and the
 * account the server store holds, so they check what reached the server as well as what is shown.
 * Every test disposes its run through using.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InviteRemindersSettingsTests
{
    /// <summary>
    /// Returns a run that is already logged in as alice, with the login scene gone and the
    /// dashboard's TopButtons initialised; the Assert fails the test when RunUntil reports false.
    /// </summary>
    static AppRun LoggedIn(Action<StandIn.Account> edit = null, bool debugBuild = false)
    {
        // The edit runs inside the seed right after AddAccount, so it can change the new account
        // before the app first reads it; the debug build flag is set in beforeBoot because it must
        // be in place when the app starts.
        var run = new AppRun(seed: store => { store.AddAccount("alice", "secret"); if (edit != null) store.Edit("alice", edit); },
            beforeBoot: () => { if (debugBuild) MCP.appBuild = MCP.AppBuild.Debug; });
        run.LogIn("alice", "secret");
        // The dashboard's buttons answer once it has its data.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")
                                       && GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true));
        return run;
    }

    /// <summary>
    /// Reads the account held by the server store, not the client's copy, so assertions on it check
    /// what the server received.
    /// </summary>
    static StandIn.Account Alice(AppRun run) => run.Server.Store.Find("alice");

    static string Shown(string path) => AppRun.Find(path).GetComponent<TMP_Text>().text;

    /// <summary>Opens the dashboard's side menu and presses one of its buttons (a device line); the menu closes again.</summary>
    static void PressInSideMenu(AppRun run, string press)
    {
        // Each press is followed by run time so the menu can open before the button is pressed and
        // close again before the caller's next line.
        run.Type("click SideGizmo/menuButton");
        run.Run(1);
        run.Type(press);
        run.Run(1);
    }

    static void OpenInvite(AppRun run) => PressInSideMenu(run, "click SideGizmo/inviteButton");

    static void OpenSettings(AppRun run)
    {
        PressInSideMenu(run, "click SideGizmo/settingsButton");
        // The settings screen answers input only once its static inInitPhase flag has cleared.
        Assert.True(run.RunUntil(() => !Settings_Screen.inInitPhase));
    }

    static void OpenReminders(AppRun run)
    {
        // The side menu's reminders button shows only on mobile builds: on this desktop one only a call reaches its handler.
        PressInSideMenu(run, "call Canvas/SideGizmo SideGizmo.OnRemindersButtonPress");
        // Waits for both the popup's init flag and its waiting popup to go, so the reminder rows
        // hold the stored times before the test reads them.
        Assert.True(run.RunUntil(() => !RemindersPopup.inInitPhase && !AppRun.Find("RemindersPopup(Clone)/waitingPopup").activeSelf));
    }

    const string Form = "InviteCanvas/invitePanel/";

    /// <summary>
    /// product is the index of the productSelection option: in these tests index 1 is stored as
    /// appType "6", index 2 as "3", and index 0 keeps the send button off.
    /// </summary>
    static void FillInvite(AppRun run, string first, string last, string email, int product)
    {
        run.Type("set " + Form + "firstNameField " + first);
        run.Type("set " + Form + "lastNameField " + last);
        run.Type("set " + Form + "emailField " + email);
        run.Type("set " + Form + "productSelection " + product);
    }

    const string Reminders = "RemindersPopup(Clone)/notificationsEnabledPanel/";

    /// <summary>The reminder row of session 1 or 2.</summary>
    static string Row(int session) => Reminders + (session == 1 ? "sessionOneReminderObj/" : "sessionTwoReminderObj/");

    [Fact]
    public void InviteSentIsStoredWithTheRecipientGiven()
    {
        using var run = LoggedIn();
        OpenInvite(run);
        FillInvite(run, "Bob", "Smith", "bob.smith@example.info", 1);
        Assert.True(AppRun.Find(Form + "emailField/Valid").activeSelf);
        Assert.True(AppRun.Find(Form + "sendEmailInviteButton").GetComponent<Button>().interactable);
        run.Type("click " + Form + "sendEmailInviteButton");
        // Waits for the stored invite and for the cleared first-name field together, so the
        // progress panel checks below see the finished send.
        Assert.True(run.RunUntil(() => Alice(run).invites.Count == 1 && AppRun.Find(Form + "firstNameField").GetComponent<TMP_InputField>().text == ""));
        var invite = Alice(run).invites[0];
        Assert.Equal("Bob Smith", invite.recipientName);
        Assert.Equal("bob.smith@example.info", invite.recipientEmail);
        // Option 1 is the first product code, not the option's index.
        Assert.Equal("6", invite.appType);
        Assert.False(AppRun.Find("InviteCanvas/progressPanel/Sending").activeSelf);
        Assert.True(AppRun.Find("InviteCanvas/progressPanel/DismissButton").activeSelf);

        // Dismiss brings back the invite panel, and cancel then closes the whole InviteCanvas;
        // GameObject.Find only finds active objects.
        run.Type("click InviteCanvas/progressPanel/DismissButton");
        Assert.True(AppRun.Find("InviteCanvas/invitePanel").activeSelf);
        run.Type("click " + Form + "cancelButton");
        Assert.Null(GameObject.Find("InviteCanvas"));
    }

    [Fact]
    public void InviteThatFailsShowsTheFailureUntilDismissedThenSendsAgain()
    {
        using var run = LoggedIn();
        StandIn.Account member = Alice(run);
        // Removing the account from the store makes the send fail; member keeps the same object so
        // it can be put back unchanged.
        run.Server.Store.Read(d => d.accounts.Remove(member));
        OpenInvite(run);
        FillInvite(run, "Bob", "Smith", "bob@example.com", 2);
        run.Type("click " + Form + "sendEmailInviteButton");
        Assert.True(run.RunUntil(() => AppRun.Find("InviteCanvas/progressPanel/DismissButton").activeSelf));
        Assert.True(AppRun.Find("InviteCanvas/progressPanel/Failure").activeSelf);

        run.Type("click InviteCanvas/progressPanel/DismissButton");
        // Read takes a function with a result, hence the return 0 after Add.
        run.Server.Store.Read(d => { d.accounts.Add(member); return 0; });
        run.Type("click " + Form + "sendEmailInviteButton");
        // The failure marker is cleared as soon as the send is pressed again, before any reply
        // comes in.
        Assert.False(AppRun.Find("InviteCanvas/progressPanel/Failure").activeSelf);
        // member is the very object put back into the store, so its own invites list is the one
        // that grows.
        Assert.True(run.RunUntil(() => member.invites.Count == 1));
        Assert.Equal("3", member.invites[0].appType);
    }

    /// <summary>
    /// Each row leaves one input wrong and names the marker that must show; "Smith  Jones" with its
    /// double space marks the last name invalid. The last row fills every field validly but picks
    /// product 0, so the email shows Valid while send stays off.
    /// </summary>
    [Theory]
    [InlineData("Bob", "Smith", "", 1, "emailField/Empty")]
    [InlineData("Bob", "Smith", "bob@example", 1, "emailField/Invalid")]
    [InlineData("", "Smith", "bob@example.com", 1, "firstNameField/Empty")]
    [InlineData("Bob", "Smith  Jones", "bob@example.com", 1, "lastNameField/Invalid")]
    [InlineData("Bob", "Smith", "bob@example.com", 0, "emailField/Valid")]
    public void IncompleteInviteIsRefused(string first, string last, string email, int product, string marker)
    {
        using var run = LoggedIn();
        OpenInvite(run);
        FillInvite(run, first, last, email, product);
        Assert.True(AppRun.Find(Form + marker).activeSelf);
        Assert.False(AppRun.Find(Form + "sendEmailInviteButton").GetComponent<Button>().interactable);
    }

    [Theory]
    [InlineData("InviteCanvas", "invitePanel/facebookShareButton", "facebookShareSiteURL")]
    [InlineData("InviteCanvas", "invitePanel/twitterShareButton", "twitterShareSiteURL")]
    [InlineData("SupportPopup", "supportButton", "supportLink")]
    [InlineData("SupportPopup", "informationButton", "programInstructionsLink")]
    public void LinkButtonsOpenTheMembersPage(string screen, string button, string linkId)
    {
        using var run = LoggedIn();
        // Cleared first so that Assert.Single sees only the address this click opens.
        Application.OpenedURLs.Clear();
        if (screen == "InviteCanvas") OpenInvite(run);
        else
        {
            // The support popup lives in the ContactScreen scene, which the dashboard's
            // supportButton loads.
            run.Type("click supportButton");
            Assert.True(run.RunUntil(() => AppRun.SceneLoaded("ContactScreen")));
        }
        run.Type("click " + screen + "/" + button);
        string opened = Assert.Single(Application.OpenedURLs);
        // Each address is the portal site URL plus the link id and a slash, and ends with the
        // member's guid, e.g. portalSiteURL + "supportLink/" ... "member=" + guid.
        Assert.StartsWith(MCP.portalSiteURL + linkId + "/", opened);
        Assert.EndsWith("member=" + Alice(run).guid, opened);
    }

    [Theory]
    [InlineData("closeButton", null)]
    [InlineData("welcomeVideoButton", "NewVideoPlayer")]
    public void SupportClosesOrOpensTheWelcomeVideo(string button, string sceneLoaded)
    {
        using var run = LoggedIn();
        run.Type("click supportButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("ContactScreen")));
        run.Type("click SupportPopup/" + button);
        // closeButton only has to unload ContactScreen, while welcomeVideoButton must also load
        // NewVideoPlayer and set rewatchVideo.
        Assert.True(run.RunUntil(() => !AppRun.SceneLoaded("ContactScreen") && (sceneLoaded == null || AppRun.SceneLoaded(sceneLoaded))));
        Assert.Equal(sceneLoaded != null, NewVideoPlayerController.rewatchVideo);
    }

    [Fact]
    public void ReminderTimeChangedIsStored()
    {
        // The desktop build has no native picker: its picker is the typed time field, which a debug build shows.
        using var run = LoggedIn(debugBuild: true);
        OpenReminders(run);
        Assert.Equal("18:00", Shown(Row(2) + "timeText"));
        run.Type("click " + Row(2) + "editTimeButton");
        Assert.True(AppRun.Find("timeDebugInputFieldParent").activeSelf);
        run.Type("set timeDebugInputField 23:59");
        run.Type("click timeDebugInputFieldParent/saveButton");
        // The reschedule event is awaited because it follows the cancel, so both events are stored
        // by the time it appears.
        Assert.True(run.RunUntil(() => Alice(run).reminderEvents.Any(e => e.action == "reschedule")));
        Assert.Equal("23:59", Alice(run).reminders.Single(r => r.id == "sessions2").reminder_time);
        Assert.Equal("09:00", Alice(run).reminders.Single(r => r.id == "sessions1").reminder_time);
        // Only session two is touched: the time change is a cancel followed by a reschedule, in
        // that order.
        Assert.Equal(new[] { "cancel sessions2", "reschedule sessions2" }, Alice(run).reminderEvents.Select(e => e.action + " " + e.sessionsMode));
        Assert.Equal("23:59", Shown(Row(2) + "timeText"));
        Assert.False(AppRun.Find("timeDebugInputFieldParent").activeSelf);
    }

    [Theory]
    [InlineData(false, "09:00")]
    [InlineData(true, "19:00")]
    public void FirstReminderLaterThanTheSecondIsRefusedUnlessOnMaintenance(bool maintenance, string stored)
    {
        // On maintenance the account has nextProductGuid "4" and its course flag set, which hides
        // the session two row.
        using var run = LoggedIn(a => { if (maintenance) { a.nextProductGuid = "4"; a.currentCourse.maintenance = true; } }, debugBuild: true);
        OpenReminders(run);
        // The second row is shown only off maintenance, and with it the rule that session one may
        // not be later than session two.
        Assert.Equal(!maintenance, AppRun.Find(Reminders + "sessionTwoReminderObj").activeSelf);
        run.Type("click " + Row(1) + "editTimeButton");
        run.Type("set timeDebugInputField 19:00");
        run.Type("click timeDebugInputFieldParent/saveButton");
        // A fixed wait stands in for RunUntil because the refused case stores nothing and raises
        // no event to wait for.
        run.Run(1);
        // Off maintenance, 19:00 is later than session two's 18:00, so 09:00 stays and the error
        // text shows; on maintenance there is no second row, so 19:00 is stored.
        Assert.Equal(stored, Alice(run).reminders.Single(r => r.id == "sessions1").reminder_time);
        Assert.Equal(stored, Shown(Row(1) + "timeText"));
        Assert.Equal(!maintenance, AppRun.Find("RemindersPopup(Clone)/errorTextObj").activeSelf);
    }

    [Fact]
    public void ReleaseDesktopBuildOffersNoTimePicker()
    {
        using var run = LoggedIn();
        Assert.False(MCP.isDebug);
        OpenReminders(run);
        run.Type("click " + Row(1) + "editTimeButton");
        // Without the debug build the typed time field stays hidden, so pressing edit opens
        // nothing.
        Assert.False(AppRun.Find("timeDebugInputFieldParent").activeSelf);
    }

    [Fact]
    public void ReminderSwitchedOffIsStoredAndItsNotificationCancelled()
    {
        using var run = LoggedIn();
        OpenReminders(run);
        run.Type("click " + Row(1) + "toggleButton");
        // The waiting popup must also be gone, so the toggle's colour below reflects the stored
        // state.
        Assert.True(run.RunUntil(() => Alice(run).reminderEvents.Count == 1 && !AppRun.Find("RemindersPopup(Clone)/waitingPopup").activeSelf));
        Assert.Equal(0, Alice(run).reminders.Single(r => r.id == "sessions1").is_active);
        Assert.Equal(1, Alice(run).reminders.Single(r => r.id == "sessions2").is_active);
        Assert.Equal("cancel sessions1", Alice(run).reminderEvents.Select(e => e.action + " " + e.sessionsMode).Single());
        // A switched-off row's toggle is drawn in dark grey.
        Assert.Equal(SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyDark, 1f), AppRun.Find(Row(1) + "toggleButton").GetComponent<Image>().color);

        // Closing destroys the popup rather than hiding it, so GameObject.Find finds no clone.
        run.Type("click RemindersPopup(Clone)/closeButton");
        Assert.Null(GameObject.Find("RemindersPopup(Clone)"));
    }

    [Theory]
    [InlineData("maintenance")]
    [InlineData("four sessions done")]
    public void TimePickerOffersTomorrowMorningWhenNoSessionIsLeftToday(string why)
    {
        // Either path leaves no session today: maintenance as in the earlier theory, or four
        // exercises already counted under today's date.
        using var run = LoggedIn(a =>
        {
            if (why == "maintenance") { a.nextProductGuid = "4"; a.currentCourse.maintenance = true; }
            else { a.profile.todaysExerciseCount = 4; a.profile.todaysExerciseCountDate = DateTime.Today; }
        });
        OpenReminders(run);
        // With nothing left today the picker proposes tomorrow at 9:00, e.g. today plus one day
        // plus nine hours.
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(9), AppRun.Find("TimeParent").GetComponent<DateAndTimePicker>().reminderDateTime);
        Assert.Equal(MCP.Text("reminder_tomorrow_tablet"), Shown("TimeParent/dayTitle"));
        Assert.Equal("09 : 00 AM", Shown("TimeParent/timeTitle"));
    }

    /// <summary>
    /// Reads the first Toggle, Slider or TMP_Dropdown on the object in the same text form that
    /// "set" lines take: "true"/"false", the slider value with up to two decimals in the invariant
    /// culture (0.9 gives "0.9"), or the dropdown index.
    /// </summary>
    static string ControlValue(string path)
    {
        Component control = AppRun.Find(path).GetComponents<Component>().First(c => c is Toggle || c is Slider || c is TMP_Dropdown);
        if (control is Toggle toggle) return toggle.isOn.ToString().ToLowerInvariant();
        if (control is Slider slider) return slider.value.ToString("0.##", CultureInfo.InvariantCulture);
        return ((TMP_Dropdown)control).value.ToString();
    }

    [Theory]
    [InlineData("muteObj", "false")]
    [InlineData("musicMuteObj", "false")]
    [InlineData("volumeObj", "0.2")]
    [InlineData("musicObj", "0.9")]
    [InlineData("screenSizeDropdown", "3")]
    public void SettingChangedSurvivesARestart(string control, string value)
    {
        using var run = LoggedIn();
        OpenSettings(run);
        // The new value must differ from the current one, so a pass cannot come from a default
        // that was already in place.
        Assert.NotEqual(value, ControlValue("SettingsCanvas/" + control));
        run.Type("set SettingsCanvas/" + control + " " + value);
        run.Type("click SettingsCanvas/crossButton");
        Assert.Null(GameObject.Find("SettingsCanvas"));

        // After a restart and a fresh login the value must still be there, so it must be kept
        // beyond the closed settings screen.
        run.Restart();
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
        OpenSettings(run);
        Assert.Equal(value, ControlValue("SettingsCanvas/" + control));
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(-1, false)]
    public void EquipmentToggleIsStoredOnlyWhenTheProfileHasAMode(int mode, bool offered)
    {
        // A profile with equipmentMode 1 gets the toggle, and one with -1 does not.
        using var run = LoggedIn(a => a.profile.equipmentMode = mode);
        OpenSettings(run);
        Assert.Equal(offered, AppRun.Find("SettingsCanvas/equipmentObj").activeSelf);
        run.Type("set SettingsCanvas/equipmentObj false");
        run.Run(1);
        // With mode 1, switching the toggle off stores 0 on both the server and the client
        // profile; with mode -1 the toggle is hidden and -1 stays in both places.
        int expected = offered ? 0 : mode;
        Assert.Equal(expected, Alice(run).profile.equipmentMode);
        Assert.Equal(expected, MCP.userInfo.memberProfile.equipmentMode);
    }

    [Fact]
    public void DesktopBuildKeepsPushNotificationsOff()
    {
        using var run = LoggedIn();
        // Push notifications start off on the desktop build.
        Assert.False(OneSignalManager.Instance.doNotifications);
        OpenSettings(run);
        Assert.False(AppRun.Find("SettingsCanvas/notificationsObj").activeSelf);
        // The toggle stays hidden on the desktop build; switched on all the same, it sends nothing.
        run.Type("set SettingsCanvas/notificationsObj true");
        OpenReminders(run);
        run.Run(1);
        Assert.False(AppRun.Find("SettingsCanvas/notificationsObj").activeSelf);
        Assert.True(AppRun.Find("SettingsCanvas/crossButton").activeSelf);
        Assert.False(AppRun.Find("SettingsCanvas/waitingPopup").activeSelf);
        Assert.Equal(RemindersPopupMode.ABLE_TO_DO_REMINDERS, RemindersPopup.mode);
        Assert.True(AppRun.Find("RemindersPopup(Clone)/notificationsEnabledPanel").activeSelf);
        Assert.Null(OneSignalSDK.OneSignal.AppId);
        Assert.Empty(Alice(run).pushDevices);
    }

    [Fact]
    public void EachWindowSizeLabelNamesTheSizeItGives()
    {
        using var run = LoggedIn();
        OpenSettings(run);
        // Records, for each of the four dropdown indexes, the label shown and the screen width
        // that results.
        var chosen = new (string label, int width)[4];
        for (int i = 0; i < 4; i++)
        {
            run.Type("set SettingsCanvas/screenSizeDropdown " + i);
            var dropdown = AppRun.Find("SettingsCanvas/screenSizeDropdown").GetComponent<TMP_Dropdown>();
            chosen[i] = (dropdown.options[dropdown.value].text, Screen.width);
        }
        // Settings_Screen's options run full screen, large, medium, small: the largest window first.
        Assert.Equal(new[] { "Full screen", "Large window", "Medium window", "Small window" }, chosen.Select(c => c.label));
        // The widths must already be in strictly descending order: sorting them downward and
        // dropping repeats has to give back the same sequence, so a repeated width (1280, 1280) or
        // a wider later one fails.
        Assert.Equal(chosen.Select(c => c.width).OrderByDescending(w => w).Distinct(), chosen.Select(c => c.width));
    }
}
