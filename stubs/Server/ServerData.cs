// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file is the shape of everything it keeps: one JSON file, read at start and
// written after every change. Every field has a default, so a hand-written file may leave out
// anything but the accounts' username and password.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    public sealed class ServerData
    {
        /// <summary>checkUpdateVersion.php: "1" up to date, "0" out of date, "2" out of date with a leave button.</summary>
        public string versionCheck = "1";
        /// <summary>GetServerMessage.php; an empty message hides the app's panel.</summary>
        public string serverMessage = "Stand-in server: everything you do is kept on this machine.";
        public EulaData eula = new EulaData();

        // Rules the computed answers use.
        public int insightIntervalDays = 30;
        public int insightGraceDays = 5;
        public int ratingsPerLevel = 4;
        public int ratingsBeforeBoost = 2;
        public int strikesToLock = 3;
        public int xpPerExercise = 10;
        public List<StreakBonus> streakBonuses = new List<StreakBonus> { new StreakBonus { minStreak = 3, bonus = 1.5 }, new StreakBonus { minStreak = 7, bonus = 2 } };
        public int xpLevelBase = 100;
        public int xpLevelStep = 20;
        public int numberOfLevels = 41;

        /// <summary>The exercise IDs of each kind, easiest first.</summary>
        public Dictionary<string, List<string>> exercises = new Dictionary<string, List<string>>
        {
            ["D"] = Range("D"), ["F"] = Range("F"), ["S"] = Range("S"),
        };
        /// <summary>Schedule ID -> one string a day, one letter (D/F/S) per activity of that day's session.</summary>
        public Dictionary<string, List<string>> schedules = new Dictionary<string, List<string>>
        {
            ["1"] = new List<string> { "DF", "FS", "SD" },
        };
        public List<SAQuestion> selfAssessmentQuestions = new List<SAQuestion>
        {
            new SAQuestion { SAuid = "SA01", questionType = "stm", question = "How easily do you remember what you were told a moment ago?" },
            new SAQuestion { SAuid = "SA02", questionType = "ler", question = "How easily do you recall things you learned earlier in the day?" },
            new SAQuestion { SAuid = "SA03", questionType = "con", question = "How well can you keep your attention on one task?" },
            new SAQuestion { SAuid = "SA04", questionType = "bal", question = "How steady do you feel on your feet?" },
            new SAQuestion { SAuid = "SA05", questionType = "inh", question = "How well can you stop yourself acting on impulse?" },
            new SAQuestion { SAuid = "SA06", questionType = "wrk", question = "How well can you hold a phone number in mind?" },
        };
        public GoalCategoryData goalCategories = new GoalCategoryData();
        public List<BadgeDefinition> badges = BadgeDefinition.Defaults();
        public List<ResultCategory> resultCategories = ResultCategory.Defaults();
        /// <summary>
        /// Link ID -> link. "{postfix}" in an ID or link is answered once for each app-type postfix
        /// (1 to 5); the bracketed keywords are the ones GetAppLinks tells the app to replace.
        /// </summary>
        public Dictionary<string, string> appLinks = DefaultLinks();
        public List<PushAppId> pushAppIds = new List<PushAppId> { new PushAppId { key = "tablet", appID = Guid.NewGuid().ToString() } };
        public List<NewsItem> newsFeed = new List<NewsItem>
        {
            new NewsItem { messageGUID = Guid.NewGuid().ToString(), messageType = "general_update", dateAdded = DateTime.Now, messageHeading = "Welcome", message = "Your news feed shows messages from the team here." },
        };
        public Personalisation defaultPersonalisation = Personalisation.Default();

        public List<Account> accounts = new List<Account>();

        static List<string> Range(string kind)
        {
            var ids = new List<string>();
            for (int i = 101; i <= 110; i++) ids.Add(kind + i);
            return ids;
        }

        static Dictionary<string, string> DefaultLinks()
        {
            var links = new Dictionary<string, string>();
            foreach (string id in new[]
            {
                "supportLink", "updateAppURL", "updateExerciseTesterAppURL", "resetPasswordURL", "paymentURL", "bookACallURL",
                "accountURL", "coachingURL", "programInstructionsLink", "facebookShareSiteURL", "twitterShareSiteURL",
                "facebookShareCommitmentURL", "paymentNextOrderProgressionErrorURL", "ratingHurtStrikesLockedOutContactUSURL",
                "insightPDFReportURL", "freeInsightinsightPDFReportURL", "freeInsightLockoutMoreInfoURL", "freeInsightLockoutSignupURL",
                "playServicesStorePageURL", "updateAppFromEditorTabletAmazonURL", "updateAppFromEditorTabletAndroidURL",
                "updateAppFromEditorTabletIOSURL", "updateAppStoreTabletAmazonURL", "updateAppStoreTabletAndroidURL",
                "updateAppStoreTabletIOSURL", "updateGamesAppURL", "updateGamesAppFromEditorTabletAmazonURL",
                "updateGamesAppFromEditorTabletAndroidURL", "updateGamesAppStoreTabletAmazonURL", "updateGamesAppStoreTabletAndroidURL",
            })
            {
                links[id + "{postfix}"] = "[PORTAL_URL]" + id + "/{postfix}?member=[USER_GUID]";
            }
            // ShareCommitment fills in the member's first name and commitment percentage.
            links["facebookShareCommitmentURL{postfix}"] += "&name=OBLAVAN_NAME&percent=OBLAVAN_PERCENT";
            links["welcome_video_adult"] = "[PORTAL_URL]videos/welcome_adult";
            links["welcome_video_sport"] = "[PORTAL_URL]videos/welcome_sport";
            links["welcome_video_kids"] = "[PORTAL_URL]videos/welcome_kids";
            // The server hosts no installers; the app treats this value as "no link".
            links["melviLorInstallerLinkURL"] = "NOT_SET_YET";
            links["macMelviLorInstallerLinkURL"] = "NOT_SET_YET";
            return links;
        }
    }

    public sealed class EulaData
    {
        public string eulaVersion = "1.0";
        public string eulaText = "End user licence agreement, version 1.0, of this stand-in server.";
        public string disclaimerVersion = "1.0";
        public string disclaimerText = "Disclaimer, version 1.0: stop any exercise that hurts.";
    }

    public sealed class StreakBonus { public int minStreak; public double bonus; }

    public sealed class SAQuestion { public string question; public string questionType; public string SAuid; }

    public sealed class GoalCategoryData
    {
        public List<string> areaTags = new List<string> { "goals_area01", "goals_area02", "goals_area03", "goals_area04", "goals_area05" };
        public List<string> descTags = new List<string> { "goals_desc01", "goals_desc02", "goals_desc03", "goals_desc04", "goals_desc05" };
    }

    /// <summary>
    /// A badge and when it is earned: badgeType "sessions" (ratings), "streak" (days), "level" (XP
    /// level), "insight" (insights finished), "target" (result categories at or above their low
    /// target) or "mystery" (other badges); condition is the number to reach.
    /// </summary>
    public sealed class BadgeDefinition
    {
        public int id;
        public string title_id;
        public string description_id;
        public string badgeType;
        public string condition;

        public static List<BadgeDefinition> Defaults()
        {
            var list = new List<BadgeDefinition>
            {
                Make(1, "sessions", "1"), Make(2, "sessions", "20"), Make(3, "streak", "3"), Make(4, "streak", "7"),
                Make(5, "insight", "1"), Make(6, "target", "1"), Make(7, "mystery", "4"),
            };
            // 64 to 71 are the app's level tiers: levels 5, 10, ... 40.
            for (int id = 64; id <= 71; id++) list.Add(Make(id, "level", ((id - 63) * 5).ToString()));
            return list;
        }

        static BadgeDefinition Make(int id, string type, string condition) =>
            new BadgeDefinition { id = id, title_id = "badge_title_" + id, description_id = "badge_desc_" + id, badgeType = type, condition = condition };
    }

    /// <summary>
    /// One results bar: the assessment uploads (insight numbers of InsightManager.PostInsightData)
    /// it is scored from, those it is also scored from for members of an app type, its
    /// localisation number, the title section it sits under, and its targets.
    /// </summary>
    public sealed class ResultCategory
    {
        public string tag;
        public List<int> assessments;
        /// <summary>App type (the app's numbering) -> further uploads scored for its members.</summary>
        public Dictionary<string, List<int>> assessmentsByAppType = new Dictionary<string, List<int>>();
        public int number;
        public int titleIndex;
        public float lowTarget = 60;
        public float highTarget = 80;

        public static List<ResultCategory> Defaults() => new List<ResultCategory>
        {
            Make("stm", 1, 1, 51, 121), Make("ler", 2, 1, 52, 122), Make("wrk", 3, 1, 7), Make("vis", 4, 1, 2),
            // Juniors never do the attention task: their concentration is scored from their go/no-go
            // task, so that every member's results carry the concentration bar the results tutorial
            // points at (Overview_Targets.PlayTutorial).
            Make("con", 5, 2, 1).With("5", 9), Make("inh", 6, 2, 9), Make("tsw", 7, 2, 8),
            Make("bal", 9, 3, 4), Make("rea", 10, 3, 10),
        };

        /// <summary>The uploads this bar is scored from for a member of the app type.</summary>
        public IEnumerable<int> AssessmentsFor(string appType) =>
            assessmentsByAppType != null && appType != null && assessmentsByAppType.TryGetValue(appType, out List<int> more) && more != null
                ? assessments.Concat(more) : assessments;

        ResultCategory With(string appType, params int[] more)
        {
            assessmentsByAppType[appType] = new List<int>(more);
            return this;
        }

        static ResultCategory Make(string tag, int number, int title, params int[] assessments) =>
            new ResultCategory { tag = tag, number = number, titleIndex = title, assessments = new List<int>(assessments) };
    }

    public sealed class PushAppId { public string key; public string appID; }

    public sealed class NewsItem
    {
        public string messageGUID;
        public string messageType;
        public DateTime dateAdded;
        public string messageHeading;
        public string message;
    }

    public sealed class Personalisation
    {
        public string dataGUID;
        public string environmentType = "zen";
        public List<AvatarSetting> avatarPersonalisation = new List<AvatarSetting>();
        public string dateTimeAddedDeviceTime;
        public DateTime dateTimeAddedServerTime;

        public static Personalisation Default()
        {
            var p = new Personalisation { dataGUID = Guid.NewGuid().ToString(), dateTimeAddedServerTime = DateTime.Now };
            string[] areas = { "BODY", "HAIR", "TOP", "BOTTOMS", "SHOES" };
            int[][] colours = { new[] { 224, 172, 105 }, new[] { 60, 40, 20 }, new[] { 40, 90, 160 }, new[] { 30, 30, 40 }, new[] { 240, 240, 240 } };
            for (int i = 0; i < areas.Length; i++)
                p.avatarPersonalisation.Add(new AvatarSetting { targetArea = i, targetAreaString = areas[i], style = 0, colourPaletteID = 0, sliderValue = 0.5f, colourValues = colours[i] });
            return p;
        }
    }

    /// <summary>One avatar area as the app's AvatarPersonalisationSettingsData (targetArea is the enum's number).</summary>
    public sealed class AvatarSetting
    {
        public int targetArea;
        public string targetAreaString;
        public int style;
        public int colourPaletteID;
        public float sliderValue;
        public int[] colourValues;
    }

    public sealed class Account
    {
        public string username;
        /// <summary>The plain password; the login compares Md5Sum(password + secretKey).</summary>
        public string password;
        public string guid;
        /// <summary>The app's own numbering: 1 women, 2 men, 3 sport/universal, 4 youth, 5 junior, 8 adult.</summary>
        public string appType = "3";
        public string firstName = "";
        public string lastName = "";
        public string gender = "";
        /// <summary>"true", or "disabled" / "unverified" to refuse the login with that reason.</summary>
        public string loginStatus = "true";
        /// <summary>"0" for every new account; only ServerStore.MarkPaid sets "1".</summary>
        public string hasPaid = "0";
        public string memberType = "standard";
        public string accountType = "normal";
        public string accountOrigin = "app";
        public string referringUrl = "";
        /// <summary>The EULA and disclaimer versions the member agreed to; agreed means the current version's.</summary>
        public string eulaVersion;
        public string disclaimerVersion;
        public bool exerciseTester;
        public bool simplifiedInsightRequired;
        public bool franchiseAdded;
        public DateTime dateAdded;
        public DateTime lastLogin;
        public string accessToken;
        public string authToken;
        /// <summary>The app's OrderStartState: 0 running, 1 waiting for start, 2 compulsory insight needed.</summary>
        public int orderStartState;
        public int extensionLevelThreshold;
        public string scheduleId = "1";
        public Course currentCourse;
        public Course nextCourse;
        public string nextProductGuid;
        public string maintenanceStartDate;
        /// <summary>The start of the member's first course: "vanity" days count from here.</summary>
        public DateTime firstCourseStart;

        public Profile profile = new Profile();
        public ActivityPick activity = new ActivityPick();
        public List<Rating> ratings = new List<Rating>();
        public List<StrikeRow> strikes = new List<StrikeRow>();
        /// <summary>Insight number (vanity) -> where the member left that insight.</summary>
        public Dictionary<string, InsightPlace> insightStates = new Dictionary<string, InsightPlace>();
        public List<InsightUpload> insightUploads = new List<InsightUpload>();
        public List<GoalData> goals = new List<GoalData>();
        public List<EarnedBadge> badges = new List<EarnedBadge>();
        public List<ReminderData> reminders;
        public List<ReminderEvent> reminderEvents = new List<ReminderEvent>();
        public Personalisation personalisation;
        public List<DashboardNotification> dashboardNotifications = new List<DashboardNotification>();
        public List<Notification> notifications = new List<Notification>();
        public List<string> newsFeedViewed = new List<string>();
        public List<PushDevice> pushDevices = new List<PushDevice>();
        public List<Invite> invites = new List<Invite>();
        public List<SentMessage> sentMessages = new List<SentMessage>();
    }

    public sealed class Course
    {
        public string id;
        /// <summary>"1" normal, "2" 30-day extension, "3" 90-day extension, "4" maintenance, "6" free insight, "7" fixed maintenance.</summary>
        public string productGuid = "1";
        public string orderGuid;
        public string name = "Normal course";
        public string duration = "180";
        public string price = "0";
        public DateTime dateOrdered;
        public DateTime startDate;
        public string active = "1";
        public bool onHold;
        public bool extension;
        public bool maintenance;
    }

    public sealed class Profile
    {
        public string tutorialStep = "0";
        public string previousDevice = "0";
        public string previousInput = "0";
        public int currentInsightNumber;
        public int currentInsightNumberVanity;
        public DateTime? lastInsightDate;
        /// <summary>The app's GeneralInformation list as it posted it (UpdateInsightNumber.php's generalJSON).</summary>
        public string generalInformation = "";
        public int equipmentMode = 1;
        public int todaysExerciseCount;
        public DateTime todaysExerciseCountDate;
        public string lastExerciseDay;
        public int postedStreak;
        public double experience;
        public int seenOblavanBoost;
    }

    /// <summary>The exercise picker's choice for a day.</summary>
    public sealed class ActivityPick
    {
        public int id;
        public string guid;
        public DateTime pickedDate;
    }

    public sealed class Rating
    {
        public DateTime timeStamp;
        public string startDateTime;
        public string submissionDateTime;
        public int sessionNumber;
        public string codeID;
        public int level;
        public int difficulty;
        public float rating;
        public int oblavanDay;
        public string deviceModel;
        public string exerciseLevelGUID;
        public int oblavanBoostOn;
        public DateTime received;
    }

    /// <summary>One run of "hurt" strikes; a self-certified restart begins a new row.</summary>
    public sealed class StrikeRow
    {
        public string strike_guid;
        public DateTime started;
        public List<StrikeEntry> entries = new List<StrikeEntry>();
    }

    public sealed class StrikeEntry { public string exCode; public int sessionNumber; public string deviceDate; }

    public sealed class InsightPlace { public string currentScreen; public string currentAssessment; }

    public sealed class InsightUpload
    {
        /// <summary>The member's insight number (vanity) when it was uploaded.</summary>
        public int insightNumber;
        /// <summary>The assessment's upload number: 1 attention, 2 Corsi, 3 self-assessment, 4 balance, 51/52 memory, 7 digit span, 8 task switching, 9 go/no-go, 10 reading, 121/122 junior memory.</summary>
        public int assessment;
        public string json;
        public string highestForward;
        public string highestReverse;
        public string device;
        public string input;
        public DateTime received;
    }

    public sealed class GoalData
    {
        public string goal_id;
        public int goal_number;
        public string goal_area;
        public string description;
        public DateTime date_set;
        public DateTime date_complete;
        public string history_json;
        public bool is_deleted;
    }

    public sealed class EarnedBadge { public int id; public DateTime dateAdded; public int viewed; }

    public sealed class ReminderData { public string id; public int is_active; public string reminder_time; }

    public sealed class ReminderEvent { public string action; public string sessionsMode; public DateTime time; }

    public sealed class DashboardNotification
    {
        public int id;
        public string notification_guid;
        /// <summary>set_goals, review_goals, rewards, coaching_session, oblavan_games or general_update.</summary>
        public string type;
        public int content_id;
        public DateTime datetimeadded_servertime;
        public DateTime? datetimeactioned_servertime;
        public int actioned;
        public int redundant;
        public int enabled = 1;
        public string title;
        public string body_text;
        public string action_button_text;
        public string dismiss_button_text;
    }

    /// <summary>A message for the app (type "0" asks it to send its log and then trip the message).</summary>
    public sealed class Notification
    {
        public int id;
        public DateTime date;
        public string type;
        public string appName;
        public string platform;
        public string deviceName;
        public string subject;
        public string message;
        public string hasTripped = "0";
    }

    public sealed class PushDevice { public string playerId; public string deviceOSTag; public bool shouldReceive = true; }

    public sealed class Invite { public string recipientName; public string recipientEmail; public string appType; public DateTime sent; }

    /// <summary>A mail the app asked the server to send (log or Facebook); kept, not sent.</summary>
    public sealed class SentMessage { public string kind; public string appName; public string body; public string extra; public DateTime sent; }
}
