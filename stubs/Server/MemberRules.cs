// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file holds the rules that turn what a member posted (ratings, insight
// uploads, profile) into the numbers the app asks for. Each rule is the plainest one the app's
// reading of the number implies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace StandIn
{
    static class MemberRules
    {
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public const string DateFormat = "yyyy-MM-dd";

        public static string Sql(DateTime time) => time.ToString(DateTimeFormat, CultureInfo.InvariantCulture);

        /// <summary>Whole days since the current course started (0 on its first day).</summary>
        public static int DaysOnCourse(Account a, DateTime now) => (now.Date - a.currentCourse.startDate.Date).Days;

        /// <summary>Whole days since the member's first course started.</summary>
        public static int VanityDays(Account a, DateTime now) => (now.Date - a.firstCourseStart.Date).Days;

        /// <summary>Whole days since the last finished insight, or since the first course started if none.</summary>
        public static int DaysSinceLastInsight(Account a, DateTime now) =>
            (now.Date - (a.profile.lastInsightDate ?? a.firstCourseStart).Date).Days;

        public static int RatingsOn(Account a, DateTime day) => a.ratings.Count(r => r.timeStamp.Date == day.Date);

        /// <summary>
        /// The member's day in the programme: the number of earlier days of this course on which
        /// they rated at least one exercise. Today does not count yet, so both of today's sessions
        /// use the same day of the schedule.
        /// </summary>
        public static int CurrentOblavanDay(Account a, DateTime now) =>
            a.ratings.Where(r => r.timeStamp.Date >= a.currentCourse.startDate.Date && r.timeStamp.Date < now.Date)
                     .Select(r => r.timeStamp.Date).Distinct().Count();

        /// <summary>
        /// Consecutive days with a whole session (two rated exercises), counted back from today if
        /// today already has one, else from yesterday (the app keeps a streak when the previous
        /// day had more than one exercise).
        /// </summary>
        public static int Streak(Account a, DateTime now)
        {
            DateTime day = RatingsOn(a, now) >= 2 ? now.Date : now.Date.AddDays(-1);
            int streak = 0;
            while (RatingsOn(a, day) >= 2)
            {
                streak++;
                day = day.AddDays(-1);
            }
            return streak;
        }

        /// <summary>Today's exercises as a percentage of the day's maximum (the app divides by 25, or 50 on maintenance).</summary>
        public static int TodaysProgress(Account a, DateTime now, int perDay) =>
            Math.Min(100, RatingsOn(a, now) * 100 / Math.Max(1, perDay));

        /// <summary>
        /// The share of days with a whole session (two rated exercises) among the last "days"
        /// days up to today (0: the whole course), never reaching back before the course start.
        /// </summary>
        public static int Commitment(Account a, DateTime now, int days)
        {
            int onCourse = DaysOnCourse(a, now) + 1;
            int window = days <= 0 ? onCourse : Math.Min(days, onCourse);
            if (window <= 0) return 0;
            int done = 0;
            for (int i = 0; i < window; i++) if (RatingsOn(a, now.Date.AddDays(-i)) >= 2) done++;
            return done * 100 / window;
        }

        /// <summary>The number of days among the last windowDays (up to today) with at least perDay ratings.</summary>
        public static int DaysDone(Account a, DateTime now, int windowDays, int perDay)
        {
            int done = 0;
            for (int i = 0; i < windowDays; i++) if (RatingsOn(a, now.Date.AddDays(-i)) >= Math.Max(1, perDay)) done++;
            return done;
        }

        /// <summary>Insights fall due every insightIntervalDays from the first course start: the n-th finished insight moves the next one to day n * interval.</summary>
        public static DateTime InsightDue(ServerData d, Account a) =>
            a.firstCourseStart.Date.AddDays(a.profile.currentInsightNumberVanity * d.insightIntervalDays);

        public static int DaysToInsight(ServerData d, Account a, DateTime now) => (InsightDue(d, a) - now.Date).Days;

        /// <summary>Ratings of one kind (D, F or S: the first letter of the exercise ID).</summary>
        public static int RatingsOfKind(Account a, string kind) =>
            a.ratings.Count(r => r.codeID != null && r.codeID.StartsWith(kind, StringComparison.OrdinalIgnoreCase));

        /// <summary>A kind's level: one more for every ratingsPerLevel ratings of that kind, up to the number of its exercises.</summary>
        public static int Level(ServerData d, Account a, string kind)
        {
            int count = d.exercises.TryGetValue(kind, out List<string> ids) ? ids.Count : 1;
            return Math.Min(Math.Max(1, count), 1 + RatingsOfKind(a, kind) / Math.Max(1, d.ratingsPerLevel));
        }

        /// <summary>A stable GUID naming one member's level of one kind.</summary>
        public static string LevelGuid(Account a, string kind, int level)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(a.guid + "/" + kind + "/" + level));
            return new Guid(hash).ToString();
        }

        /// <summary>The no-equipment alternative of an exercise: the exercise half the range further on.</summary>
        public static List<string> Alternatives(List<string> ids) =>
            ids.Select((id, i) => ids[(i + ids.Count / 2) % ids.Count]).ToList();

        public static StrikeRow CurrentStrikes(Account a) => a.strikes[a.strikes.Count - 1];

        /// <summary>
        /// 0 below strikesToLock strikes in the current row; at strikesToLock, 2 (the member may
        /// self-certify and restart) on the first row and 1 (locked: contact us) after a restart.
        /// </summary>
        public static int LockStatus(ServerData d, Account a)
        {
            if (CurrentStrikes(a).entries.Count < d.strikesToLock) return 0;
            return a.strikes.Count == 1 ? 2 : 1;
        }

        public static double StreakBonus(ServerData d, int streak)
        {
            double bonus = 1;
            foreach (StreakBonus b in d.streakBonuses) if (streak >= b.minStreak && b.bonus > bonus) bonus = b.bonus;
            return bonus;
        }

        /// <summary>Level boundaries grow by xpLevelStep: level L needs xpLevelBase + L * xpLevelStep more XP.</summary>
        public static (int level, double progress, double boundary) XpLevel(ServerData d, double total)
        {
            int level = 0;
            double progress = Math.Max(0, total);
            double boundary = d.xpLevelBase;
            while (level < d.numberOfLevels - 1 && progress >= boundary)
            {
                progress -= boundary;
                level++;
                boundary = d.xpLevelBase + level * d.xpLevelStep;
            }
            return (level, progress, boundary);
        }

        /// <summary>The insight scenes the app runs, in its order (InsightManager.BuildSpecific_GetInsightSceneNames).</summary>
        public static List<int> InsightAssessments(Account a, bool withReading)
        {
            if (a.simplifiedInsightRequired) return new List<int> { 3 };
            switch (a.appType)
            {
                case "4":
                    var youth = new List<int> { 51, 1, 7, 2, 4, 52 };
                    if (withReading) youth.Add(10);
                    youth.Add(3);
                    return youth;
                case "5":
                    var junior = new List<int> { 121, 8, 9, 7, 2, 4, 122 };
                    if (withReading) junior.Add(10);
                    junior.Add(3);
                    return junior;
                default:
                    return new List<int> { 51, 1, 7, 2, 4, 52, 3 };
            }
        }

        public static readonly Dictionary<int, string> SceneNames = new Dictionary<int, string>
        {
            [51] = "ShortTermMemoryAssessment", [1] = "AttentionAssessmentBaseGame", [7] = "DigitSpan", [2] = "CorsiBlocks",
            [4] = "BalanceAssessment", [52] = "LongTermMemoryAssessment", [10] = "ReadingAssessment", [3] = "SelfAssessment",
            [121] = "ShortTermMemoryAssessmentJunior", [8] = "TaskSwitchingAssessment", [9] = "GoNoGoAssessment",
            [122] = "LongTermMemoryAssessmentJunior",
        };

        /// <summary>The last upload of each assessment for each insight number.</summary>
        public static List<InsightUpload> LatestUploads(Account a) =>
            a.insightUploads.GroupBy(u => (u.insightNumber, u.assessment)).Select(g => g.Last()).OrderBy(u => u.insightNumber).ThenBy(u => u.received).ToList();

        /// <summary>
        /// An upload's score out of 100:
        /// - trial lists (attention, task switching, go/no-go, memory, reading, Corsi and
        ///   digit span blocks): the share of correct answers among the trials that are not
        ///   practice (isPractice/is_practice "1" or trialType "P");
        /// - junior memory: numberCorrect out of the correct answers asked for;
        /// - balance: the mean time held over the four stances, out of the 30-second maximum;
        /// - self-assessment: no score (it is compared answer by answer instead).
        /// </summary>
        public static double? Score(InsightUpload u)
        {
            try { return ScoreOf(u.assessment, JsonNode.Parse(u.json ?? "")); }
            catch (Exception) { return null; }
        }

        static double? ScoreOf(int assessment, JsonNode root)
        {
            if (root == null) return null;
            switch (assessment)
            {
                case 3:
                    return null;
                case 4:
                    if (root is not JsonArray stances || stances.Count == 0) return null;
                    double held = stances.Sum(s => Math.Clamp(Number(Text(s, "trialTime")), 0, 30));
                    return Math.Round(held / stances.Count / 30 * 100, 1);
                case 121:
                case 122:
                    JsonNode info = root is JsonObject ? root["questionInfo"] : null;
                    int asked = (info?["correctAnswers"] as JsonArray)?.Count ?? 0;
                    if (asked == 0) return null;
                    return Math.Round(Math.Min(1, Number(Text(info, "numberCorrect")) / asked) * 100, 1);
                default:
                    JsonArray trials = root as JsonArray ?? (root is JsonObject ? root["questionInfo"] as JsonArray ?? root["captureData"] as JsonArray : null);
                    if (trials == null) return null;
                    var scored = trials.Where(t => t is JsonObject && Text(t, "isPractice") != "1" && Text(t, "is_practice") != "1" && Text(t, "trialType") != "P").ToList();
                    if (scored.Count == 0) return null;
                    int correct = scored.Count(t => Text(t, "isCorrect") == "1" || Text(t, "is_correct") == "1");
                    return Math.Round(100.0 * correct / scored.Count, 1);
            }
        }

        /// <summary>The mean response time (seconds) of an attention upload's correct main trials, or null.</summary>
        public static double? MeanResponseTime(InsightUpload u)
        {
            try
            {
                if (JsonNode.Parse(u.json ?? "") is not JsonArray trials) return null;
                var times = trials.Where(t => t is JsonObject && Text(t, "isPractice") != "1" && Text(t, "isCorrect") == "1")
                                  .Select(t => Number(Text(t, "responceTime"))).Where(t => t > 0).ToList();
                return times.Count == 0 ? null : Math.Round(times.Average(), 3);
            }
            catch (Exception) { return null; }
        }

        /// <summary>Self-assessment answers of an upload: SAuid -> answer index.</summary>
        public static Dictionary<string, int> Answers(InsightUpload u)
        {
            var answers = new Dictionary<string, int>();
            try
            {
                if (JsonNode.Parse(u.json ?? "") is JsonArray list)
                    foreach (JsonNode item in list)
                        if (Text(item, "SAuid") is string id && int.TryParse(Text(item, "score"), out int score)) answers[id] = score;
            }
            catch (Exception) { }
            return answers;
        }

        /// <summary>A field as text, whether the app sent it as a string or a number.</summary>
        public static string Text(JsonNode node, string name)
        {
            if (node is not JsonObject obj || !obj.TryGetPropertyValue(name, out JsonNode value) || value == null) return null;
            return value is JsonValue v && v.TryGetValue(out string s) ? s : value.ToJsonString();
        }

        public static double Number(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : 0;
    }
}
