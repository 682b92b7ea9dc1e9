/*
 * Declares the shared data types of the partial MCP MonoBehaviour: build and product constants, a
 * table of PlayerPrefs key strings with a one-time Android first-launch step, plain field holders
 * for user, course, insight, badge, goal and personalisation data, and the enums those holders
 * use. Most classes are field bags with no logic of their own. The few methods map stored text
 * codes to enums, read results out of fixed-position float lists or parallel lists, or copy and
 * reset goal and personalisation data. Persistent state touched here is limited to PlayerPrefs and
 * the writable static ints in Constants.
 */
using System;
using UnityEngine;

public partial class MCP : MonoBehaviour
{
    /// <summary>
    /// The const members are compiled into every caller as literal values, so changing one needs
    /// those callers rebuilt; the three static ints below are ordinary fields and can be reassigned
    /// at runtime.
    /// </summary>
    public static class Constants {
        public const string buildVersion = "1.49.002";
        public const string cortexVersion = "1.0.0.10.6";
        public const string companyName = "Brightmoor Training Ltd.";
        public const string productName = "Brightmoor Training";
        public const string productNameExerciseViewer = "Brightmoor Training Exercise Viewer";
        public const string bundleIdentifier = "com.melrazo.zptablet";
        public const string desktopBundleIdentifier = "com.melrazo.zpdesktop";
        public const string desktopBundleIdentifierExerciseViewer = "com.melrazo.zpexerciseviewerdesktop";
        public const int iosBundleNumber = 127;
        public const int andBundleNumber = 127;
        public const int aznBundleNumber = 127;
        public const int MAX_RETRY_NUMBER = 3;
        /// <summary>
        /// Unlike the consts above, these thresholds are writable statics, so any code that changes
        /// them alters the value seen by every later reader for the rest of the run.
        /// </summary>
        public static int insightBoundary = 30;
        public static int numDaysSuggestInsight = 5;
        public static int numDaysUpsell = 14;
        /// <summary>
        /// Picks between the two product name constants using whatever
        /// BuildID.IsExerciseViewerBuild reports for the running build.
        /// </summary>
        public static string GetProductName() {
            return BuildID.IsExerciseViewerBuild() ? productNameExerciseViewer : productName;
        }
    }
    public static class PlayerPrefsManager {
        /// <summary>
        /// Each member is turned into a stored text key by GetPlayerPrefsIdentifier; the numeric
        /// values only order the members and never reach PlayerPrefs themselves.
        /// </summary>
        public enum PlayerPrefsIdentifier {
            RESOLUTION_LEVEL = 0,
            MUSIC_ENABLED = 1,
            MUSIC_VOLUME = 2,
            SOUND_ENABLED = 3,
            SOUND_VOLUME = 4,
            MUSIC_IN_SESSIONS = 5,
            REMEMBER_ME = 6,
            USERNAME = 7,
            PASSWORD_HASH = 8,
            PASSWORD_LENGTH = 9,
            DESKTOP_WINDOW_SIZE = 10,
            PROMPTS_IN_SESSIONS = 11,
            ANDROID_PERMISSION_PROMPT = 12,
            IOS_PERMISSION_PROMPT = 13,
            FIRST_INSTALL_ANDROID_LAUNCH = 14,
        }
        /// <summary>
        /// The returned strings are the keys under which values persist in PlayerPrefs across
        /// launches, so editing one makes earlier saved data unreachable under its new key. Some
        /// keys differ from their member names, for example PASSWORD_HASH maps to "Password" and
        /// DESKTOP_WINDOW_SIZE to "DesktopScreenSize". A value outside the enum, such as
        /// (PlayerPrefsIdentifier)99, falls to the default and yields "ERROR".
        /// </summary>
        public static string GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier identifier) {
            switch (identifier) {
                case PlayerPrefsIdentifier.RESOLUTION_LEVEL: return "ResLevel";
                case PlayerPrefsIdentifier.MUSIC_ENABLED: return "MusicEnabled";
                case PlayerPrefsIdentifier.MUSIC_VOLUME: return "MusicVolume";
                case PlayerPrefsIdentifier.SOUND_ENABLED: return "SoundEnabled";
                case PlayerPrefsIdentifier.SOUND_VOLUME: return "SoundVolume";
                case PlayerPrefsIdentifier.MUSIC_IN_SESSIONS: return "MusicInSessions";
                case PlayerPrefsIdentifier.REMEMBER_ME: return "RememberMe";
                case PlayerPrefsIdentifier.USERNAME: return "UserName";
                case PlayerPrefsIdentifier.PASSWORD_HASH: return "Password";
                case PlayerPrefsIdentifier.PASSWORD_LENGTH: return "PasswordLength";
                case PlayerPrefsIdentifier.DESKTOP_WINDOW_SIZE: return "DesktopScreenSize";
                case PlayerPrefsIdentifier.PROMPTS_IN_SESSIONS: return "PromptsInSessions";
                case PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT: return "AndroidPermissionPrompt";
                case PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT: return "iOSPermissionPrompt";
                case PlayerPrefsIdentifier.FIRST_INSTALL_ANDROID_LAUNCH: return "FirstInstallAndroidLaunch";
                default: return "ERROR";
            }
        }
        /// <summary>
        /// Runs its body at most once per stored preference set on Android builds: the first call
        /// clears any saved Android permission prompt value and then writes a marker key, so every
        /// later call returns early at the HasKey check.
        /// </summary>
        public static void FirstInstallAndroidNotificationPromptProcess() {
            string firstLaunchKey = GetPlayerPrefsIdentifier(PlayerPrefsIdentifier.FIRST_INSTALL_ANDROID_LAUNCH);
            // Non-Android builds and installs that already carry the marker leave PlayerPrefs
            // untouched.
            if (!BuildID.IsAndroidBuild() || PlayerPrefs.HasKey(firstLaunchKey)) {
                return;
            }
            // Removing this key makes later reads of the Android permission prompt preference see
            // it as never set.
            PlayerPrefs.DeleteKey(GetPlayerPrefsIdentifier(PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT));
            // The marker is written after the delete so the clearing step is what the marker
            // records; the stored text itself is not read here, only its presence.
            PlayerPrefs.SetString(firstLaunchKey, "DONE");
            // Flushes both changes to disk immediately instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// Carries the list of links together with the placeholder keywords named by its fields; no
    /// substitution happens in this class.
    /// </summary>
    public class AppLinksData {
        public System.Collections.Generic.List<AppLink> appLinks;
        public string userGUIDReplaceKeyword;
        public string insightNumberVanityReplaceKeyword;
        public string insightNumberVanityPlusOneReplaceKeyword;
        public string serverURLReplaceKeyword;
        public string portalURLReplaceKeyword;
        public string oblavanLoginAccessTokenKeyword;
        public string oblavanLoginAuthTokenKeyword;
    }
    /// <summary>
    /// The three fields suffixed BeforeSession sit beside the current level, progress and boundary
    /// fields, giving a second set of the same three values.
    /// </summary>
    public class ExperienceData {
        public int noOfLevels;
        public int currentLevel;
        public float currentExperienceProgress;
        public float currentLevelBoundary;
        public float totalExperience;
        public int levelBeforeSession;
        public float experienceProgressBeforeSession;
        public float boundaryBeforeSession;
    }
    public class ExperienceRewardData {
        public float experienceAwardedForExercise;
        public float oblavanStreakBonus;
    }
    public class BadgeProcessingData {
        public int id;
        public string title_id;
        public string description_id;
        public string badgeType;
        public string condition;
    }
    public class Badge {
        public int id;
        public string dateAdded;
        public int viewed;
    }
    public class BadgeTargetInformation {
        public string category;
        public float best;
        public float lowTarget;
        public float highTarget;
        /// <summary>
        /// Stores the four values exactly as given, with no checks on their order or range.
        /// </summary>
        public BadgeTargetInformation(string _category, float _best, float _lowTarget, float _highTarget) {
            category = _category;
            best = _best;
            lowTarget = _lowTarget;
            highTarget = _highTarget;
        }
    }
    public class Reminder {
        public string id;
        public int is_active;
        public string reminder_time;
        public Reminder() { }
        public Reminder(string _id, int _is_active, string _reminder_time) {
            id = _id;
            is_active = _is_active;
            reminder_time = _reminder_time;
        }
    }
    /// <summary>
    /// barScoreValues maps a category id to a float list read by fixed position: 0 initial, 1
    /// latest, 2 best, 3 low target, 4 high target, 5 exceeded flag, 6 title index. Each getter
    /// throws KeyNotFoundException for an unknown id and ArgumentOutOfRangeException if that list
    /// is shorter than the position it reads.
    /// </summary>
    public class OverviewResults {
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<float>> barScoreValues;
        public System.Collections.Generic.Dictionary<string, string> localiseInfo;
        public System.Collections.Generic.List<string> order;
        public string lastInsightDate;
        public int numberOfTitleSections;
        public float GetInitialScoreForCategory(string categoryID) { return barScoreValues[categoryID][0]; }
        public float GetLatestScoreForCategory(string categoryID) { return barScoreValues[categoryID][1]; }
        public float GetBestScoreForCategory(string categoryID) { return barScoreValues[categoryID][2]; }
        public float GetLowTargetForCategory(string categoryID) { return barScoreValues[categoryID][3]; }
        public float GetHighTargetForCategory(string categoryID) { return barScoreValues[categoryID][4]; }
        /// <summary>
        /// The flag is truncated to int before the comparison, so 1.0 and 1.7 both give true, while
        /// 0.99 and 2.0 give false.
        /// </summary>
        public bool GetTargetExceeded(string categoryID) { return (int)barScoreValues[categoryID][5] == 1; }
        /// <summary>
        /// Truncates toward zero, so a stored 2.9 yields title index 2.
        /// </summary>
        public int GetTitleIndex(string categoryID) { return (int)barScoreValues[categoryID][6]; }
    }
    /// <summary>
    /// The scores lists, dates, commitments, device_info, input_info and insightNumbers are
    /// parallel to indicesForNos: each getter finds its argument's position there and reads the
    /// same position in the target list.
    /// </summary>
    public class SubcategoryResults {
        public System.Collections.Generic.List<int> indicesForNos;
        public System.Collections.Generic.List<int> insightNumbers;
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<float>> scores;
        public System.Collections.Generic.List<string> dates;
        public System.Collections.Generic.List<int> commitments;
        public System.Collections.Generic.List<int> device_info;
        public System.Collections.Generic.List<int> input_info;
        public string specificTags;
        public System.Collections.Generic.Dictionary<string, string> localiseInfo;
        public int maxPagesForUser;
        public string lastInsightDate;
        public System.Collections.Generic.List<int> limitsUsed;
        /// <summary>
        /// Example: with indicesForNos [3, 5, 8] an argument of 5 gives position 1, so the result
        /// is scores[tag][1]. An argument missing from indicesForNos makes IndexOf return -1, which
        /// throws ArgumentOutOfRangeException. With duplicate entries in indicesForNos, only the
        /// first match is used.
        /// </summary>
        public float GetCategoryScoreForInsightNumber(string subCategoryTag, int indexInInsightNos) { return scores[subCategoryTag][indicesForNos.IndexOf(indexInInsightNos)]; }
        public int GetCommitmentForInsightNumber(int indexInInsightNos) { return commitments[indicesForNos.IndexOf(indexInInsightNos)]; }
        /// <summary>
        /// Device and input are stored as ints and handed back as their decimal text, so a stored 2
        /// becomes "2".
        /// </summary>
        public string GetDeviceForInsightNumber(int indexInInsightNos) { return device_info[indicesForNos.IndexOf(indexInInsightNos)].ToString(); }
        public string GetInputMethodForInsightNumber(int indexInInsightNos) { return input_info[indicesForNos.IndexOf(indexInInsightNos)].ToString(); }
        public string GetInsightDateForInsightNumber(int indexInInsightNos) { return dates[indicesForNos.IndexOf(indexInInsightNos)]; }
        public string GetInsightNumber(int indexInInsightNos) { return insightNumbers[indicesForNos.IndexOf(indexInInsightNos)].ToString(); }
    }
    public class AdditionalRawResultsData {
        public System.Collections.Generic.Dictionary<string, float> additionalRawValueData;
        public System.Collections.Generic.Dictionary<string, string> additionalTextData;
    }
    public class SelfAssessmentComparisonResults {
        public System.Collections.Generic.List<int> firstAndLatestInsightNos;
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> SAuids;
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> SAscores;
        public string specificTags;
        public System.Collections.Generic.Dictionary<string, string> localiseInfo;
        public string lastInsightDate;
    }
    public class RatingHurtStrikesInfo {
        public string strike_guid;
        public int lock_status;
        public string strike_json;
        public int strike_count;
    }
    public class RatingHurtStrikeEntry {
        public string exCode;
        public int sessionNumber;
        public string deviceDate;
    }
    public class InsightSanityAssessmentNumberData {
        public int insightSanityAssessmentIndexNeeded;
        public string insightAssessmentNameIdentifier;
    }
    public class MissedInsightCheckData {
        public bool processed;
        public string insightDueDateChecked;
        public int daysSinceLastDueDate;
        public int daysOverdue;
        public bool missedInsight;
        public int insightWindowsNotDoneInsight;
        public int currentInsightNumber;
        public int currentInsightNumberVanity;
    }
    public class AvatarPersonalisationSettingsData {
        public AvatarPersonalisationTargetArea targetArea;
        public string targetAreaString;
        public int style;
        public int colourPaletteID;
        public float sliderValue;
        public int[] colourValues;
    }
    public class AppPersonalisationData {
        public string dataGUID;
        public string environmentType;
        public System.Collections.Generic.List<AvatarPersonalisationSettingsData> avatarPersonalisation;
        public string dateTimeAddedDeviceTime;
        public string dateTimeAddedServerTime;
        /// <summary>
        /// Builds a new list but fills it with the same AvatarPersonalisationSettingsData objects.
        /// Adding or removing entries in the copy leaves the original list alone, while editing an
        /// entry's fields is seen through both. A null avatarPersonalisation makes the List
        /// constructor throw ArgumentNullException.
        /// </summary>
        public AppPersonalisationData Copy() {
            return new AppPersonalisationData {
                dataGUID = dataGUID,
                environmentType = environmentType,
                avatarPersonalisation = new System.Collections.Generic.List<AvatarPersonalisationSettingsData>(avatarPersonalisation),
                dateTimeAddedDeviceTime = dateTimeAddedDeviceTime,
                dateTimeAddedServerTime = dateTimeAddedServerTime,
            };
        }
    }
    public class AppDashboardNotificationData {
        public int id;
        public string notification_guid;
        public string user_guid;
        public string type;
        public int content_id;
        public string datetimeadded_servertime;
        public string datetimeactioned_servertime;
        public int actioned;
        public int redundant;
        public int enabled;
        public string title;
        public string body_text;
        public string action_button_text;
        public string dismiss_button_text;
    }
    public class GeneralInformation {
        public int insightNumber;
        public string device;
        public string input;
        public int commitment;
        public DateTime insightStartDate;
        public DateTime insightEndDate;
    }
    public class UpdateCurrentInsightValues {
        public int currentInsightNumber;
        public int currentInsightNumberVanity;
        public string generalJSON;
        public UpdateCurrentInsightValues(int number, int numberVanity, string json) {
            currentInsightNumber = number;
            currentInsightNumberVanity = numberVanity;
            generalJSON = json;
        }
    }
    public class SubcategoryResultsValues {
        public int page;
        public int numberDisplayedAtOnce;
        public System.Collections.Generic.List<string> includeTags;
        public SubcategoryResultsValues(int _page, int _numberDisplayedAtOnce, System.Collections.Generic.List<string> _includeTags) {
            page = _page;
            numberDisplayedAtOnce = _numberDisplayedAtOnce;
            includeTags = _includeTags;
        }
    }
    public class UpdateReceiveNotificationValues {
        public GameObject toggle;
        public GameObject spinner;
        public GameObject crossButton;
        public bool toggleValue;
        public UpdateReceiveNotificationValues(GameObject _toggle, GameObject _spinner, GameObject _crossButton, bool _toggleValue) {
            toggle = _toggle;
            spinner = _spinner;
            crossButton = _crossButton;
            toggleValue = _toggleValue;
        }
    }
    public class UserInfo {
        public string loginSuccess;
        public DateTime lastLogin;
        public string username;
        public string firstName;
        public string lastName;
        public string gender;
        public string next_product_guid;
        public string maintenance_start_date;
        public CourseInfo currentCourseInfo;
        public CourseInfo nextCourseInfo;
        public bool eulaAgreed;
        public bool disclaimerAgreed;
        public string guid;
        public MemberProfile memberProfile;
        public string userAppType;
        public string hasPaid;
        public string account_origin;
        public string member_type;
        public bool isFranchiseAddedUser;
        public bool simplifiedInsightRequired;
        public string oblavanLoginAccessToken;
        public string oblavanLoginAuthToken;
    }
    public class MemberProfile {
        public string firstName;
        public string lastName;
        public string experience;
        public int currentOblavanDay;
        public int currentInsightNumber;
        public int currentInsightNumberVanity;
        public int currentOblavanStreak;
        public int todaysExerciseCount;
        public string tutorialStep;
        public string previousDevice;
        public string previousInput;
        public string lastInsightDate;
        public string generalInfomation;
        public int equipmentMode;
        public string dLevel;
        public string fLevel;
        public string sLevel;
    }
    /// <summary>
    /// Fields are set individually by callers; no constructor here fills or checks them.
    /// </summary>
    public class ActivityRating {
        /// <summary>
        /// No rating yet; the session makes one when it first needs it.
        /// </summary>
        public static readonly ActivityRating None = null;
        public DateTime timeStamp;
        public string startDateTime;
        public string submissionDateTime;
        public int oblavanDay;
        public int sessionNumber;
        public string codeID;
        public int level;
        public int difficulty;
        public float rating;
        public string comment;
        public string exerciseLevelGUID;
        public int oblavanBoostOn;
    }
    /// <summary>
    /// Holds the same kind of rating fields as ActivityRating, but every value, numbers included,
    /// is kept as text, so numeric use needs parsing first.
    /// </summary>
    public class IncomingActivityRating {
        public string timeStamp;
        public string oblavanDay;
        public string sessionNumber;
        public string codeID;
        public string level;
        public string difficulty;
        public string rating;
        public string comment;
        public string mentalTask;
        public string exerciseLevelGUID;
    }
    /// <summary>
    /// The flag sits beside a list of entries that each carry their own hasTransmitted flag;
    /// nothing in this class keeps the two in step.
    /// </summary>
    public class OfflineTransmissionLog {
        public System.Collections.Generic.List<TransmissionLogURLEntry> transmissionLog;
        public bool hasTransmitted;
    }
    public class TransmissionLogURLEntry {
        public DateTime timeStamp;
        public string guid;
        public System.Collections.Generic.List<string> url;
        public bool hasTransmitted;
    }
    public class LoginToken {
        public string username;
        public string password;
        public LoginToken(string _username, string _password) {
            username = _username;
            password = _password;
        }
    }
    /// <summary>
    /// Both fields start as the text "0" rather than null, so a fresh instance can be read without
    /// a null check.
    /// </summary>
    public class InsightState {
        public string currentScreen = "0";
        public string currentAssessment = "0";
    }
    public class OblavanMessage {
        public int id;
        public DateTime date;
        public string type;
        public string username;
        public string appName;
        public string platform;
        public string deviceName;
        public string subject;
        public string message;
        public string hasTripped;
    }
    public class CourseInfo {
        public string id;
        public string product_guid;
        public string user_guid;
        public string order_guid;
        public string date_ordered_orig;
        public string date_ordered;
        public string start_date;
        public string active;
        public string name;
        public string duration;
        public string price;
        public bool onHold;
        public bool @extension;
        public bool maintenance;
        /// <summary>
        /// Matches the exact product_guid text, case and all. Codes "2", "3", "4", "6" and "7" map
        /// to named products; any other text, including "1", "5" and null, gives NORMAL. The enum's
        /// numeric values are not the codes: "6" returns FREE_INSIGHT, whose value is 5.
        /// </summary>
        public ProductType GetProductType() {
            switch (product_guid) {
                case "2": return ProductType.THIRTY_DAY_EXTENSION;
                case "3": return ProductType.NINETY_DAY_EXTENSION;
                case "4": return ProductType.MAINTENANCE;
                case "6": return ProductType.FREE_INSIGHT;
                case "7": return ProductType.MAINTENANCE_FIXED;
                default: return ProductType.NORMAL;
            }
        }
    }
    public class CourseInfoParent {
        public CourseInfo current;
        public CourseInfo next;
        public string next_product_guid;
        public string maintenance_start_date;
    }
    public class AppEULADisclaimerData {
        public string eulaVersion;
        public string eulaText;
        public string disclaimerVersion;
        public string disclaimerText;
    }
    public class UserAccountTypeInfo {
        public string account_type;
        public string referring_url;
        public string dateAdded;
        /// <summary>
        /// Only the exact text "free_insight" yields FREE_INSIGHT; every other value, null
        /// included, yields NORMAL, so this method never returns FREE_EXTENSION.
        /// </summary>
        public AccountTypeAndOrigin GetAccountTypeAndOrigin() {
            return account_type == "free_insight" ? AccountTypeAndOrigin.FREE_INSIGHT : AccountTypeAndOrigin.NORMAL;
        }
    }
    public class DaysOnCourse {
        public int days_on_course;
        public int days_on_course_vanity;
        public int days_on_insight_assessment;
    }
    /// <summary>
    /// All four fields start as empty strings rather than null, so reading one before it is
    /// assigned returns empty text.
    /// </summary>
    private class LastInsightDate {
        public string insight_no = string.Empty;
        public string completion_date = string.Empty;
        public string timeStamp = string.Empty;
        public string timeStampDate = string.Empty;
    }
    public class ActivityData {
        public int id;
        public string guid;
        public string exerciseD_IDs;
        public string exerciseF_IDs;
        public string exerciseS_IDs;
        public string exerciseD_AltIDs;
        public string exerciseF_AltIDs;
        public string exerciseS_AltIDs;
        public int DLevel;
        public int FLevel;
        public int SLevel;
        public int numRatingsForUpdate;
        public int scheduleID;
        public int seenOblavanBoost;
        public int numDRatingsSubmitted;
        public int numFRatingsSubmitted;
        public int numSRatingsSubmitted;
        public string exerciseDLevelGUID;
        public string exerciseFLevelGUID;
        public string exerciseSLevelGUID;
    }
    public class AppLink {
        public string linkID;
        public string link;
    }
    [Serializable]
    public class Goal {
        /// <summary>
        /// A single dated integer value; the parameterless constructor leaves date null and value
        /// zero.
        /// </summary>
        public class HistoryEntry {
            public string date;
            public int value;
            public HistoryEntry() { }
            public HistoryEntry(string d, int v) {
                date = d;
                value = v;
            }
        }
        public int goal_number;
        public string goal_id;
        public DateTime date_set;
        public DateTime date_complete;
        public bool is_deleted;
        public string goal_area;
        public System.Collections.Generic.List<HistoryEntry> history;
        public string history_json;
        public string description;
        /// <summary>
        /// Routes construction through Reset, so a new goal starts with an empty history and a
        /// goal_number of -1.
        /// </summary>
        public Goal() {
            Reset();
        }
        /// <summary>
        /// Overwrites this instance field by field. History gets a fresh list of newly built
        /// entries, so later edits to either goal's history never reach the other. A null history
        /// on toCopy fails in the foreach, and a null history_json or description makes string.Copy
        /// throw ArgumentNullException.
        /// </summary>
        public void Copy(MCP.Goal toCopy) {
            goal_number = toCopy.goal_number;
            goal_id = toCopy.goal_id;
            date_set = toCopy.date_set;
            date_complete = toCopy.date_complete;
            is_deleted = toCopy.is_deleted;
            goal_area = toCopy.goal_area;
            // A new list is assigned instead of clearing the old one, so any other holder of this
            // goal's previous history list keeps its old contents.
            history = new System.Collections.Generic.List<HistoryEntry>();
            foreach (HistoryEntry entry in toCopy.history) {
                history.Add(new HistoryEntry(entry.date, entry.value));
            }
            history_json = string.Copy(toCopy.history_json);
            description = string.Copy(toCopy.description);
        }
        /// <summary>
        /// Clears the history list in place when it already exists, so anything else holding that
        /// same list sees it empty afterwards. date_set and date_complete are not touched and keep
        /// whatever they held before.
        /// </summary>
        public void Reset() {
            if (history == null) {
                history = new System.Collections.Generic.List<HistoryEntry>();
            } else {
                history.Clear();
            }
            goal_id = string.Empty;
            description = string.Empty;
            // -1 is the goal number a reset goal carries until one is assigned.
            goal_number = -1;
            goal_area = string.Empty;
            is_deleted = false;
            history_json = string.Empty;
        }
        /// <summary>
        /// Each value is inserted at the front, so the list runs newest first: adding A then B
        /// leaves [B, A].
        /// </summary>
        public void AddHistoryValue(string dateTime, int value) {
            history.Insert(0, new HistoryEntry(dateTime, value));
        }
    }
    /// <summary>
    /// AccountTypeAndOrigin is the return type of UserAccountTypeInfo.GetAccountTypeAndOrigin,
    /// which only ever produces NORMAL or FREE_INSIGHT.
    /// </summary>
    public enum AccountTypeAndOrigin {
        NORMAL = 0,
        FREE_INSIGHT = 1,
        FREE_EXTENSION = 2,
    }
    public enum AppBuild {
        Debug = 0,
        Staging = 1,
        Production = 2,
    }
    public enum AvatarPersonalisationTargetArea {
        BODY = 0,
        HAIR = 1,
        TOP = 2,
        BOTTOMS = 3,
        SHOES = 4,
        GENDER = 5,
    }
    /// <summary>
    /// Apart from TOTAL at 0, each member's value equals the count in its name, so casting the enum
    /// to int gives that number directly.
    /// </summary>
    public enum CommitmentValue {
        TOTAL = 0,
        SEVEN = 7,
        FOURTEEN = 14,
        TWENTYONE = 21,
        TWENTYEIGHT = 28,
        THIRTY = 30,
    }
    public enum NetworkCortexAfterRequestLogStatus {
        SUCCESS = 0,
        FAILED = 1,
        EXCEPTION = 2,
        NO_RESPONSE = 3,
        UNKNOWN_ERROR = 4,
    }
    public enum OrderStartState {
        ORDER_RUNNING_NO_ACTION_NEEDED = 0,
        ORDER_WAITING_FOR_START = 1,
        COMPULSORY_INSIGHT_NEEDED = 2,
    }
    /// <summary>
    /// Numbering starts at 1, so default(ProductType), which is 0, matches no named member.
    /// </summary>
    public enum ProductType {
        NORMAL = 1,
        THIRTY_DAY_EXTENSION = 2,
        NINETY_DAY_EXTENSION = 3,
        MAINTENANCE = 4,
        FREE_INSIGHT = 5,
        MAINTENANCE_FIXED = 6,
    }
}
