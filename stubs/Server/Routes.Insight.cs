// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file keeps the insight assessments: every upload with all its fields, the
// place the member left an insight, the insight numbers, and the self-assessment questions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    sealed partial class Routes
    {
        static readonly Dictionary<string, int> UploadPaths = new Dictionary<string, int>
        {
            ["PostAttentionData.php"] = 1, ["PostCorsiData.php"] = 2, ["PostSelfAssessmentData.php"] = 3, ["PostBalanceData.php"] = 4,
            ["PostShortMemoryAssessmentData.php"] = 51, ["PostLongMemoryAssessmentData.php"] = 52,
            ["PostDigitSpanData.php"] = 7, ["PostTaskSwitchingData.php"] = 8, ["PostGoNoGoData.php"] = 9, ["PostReadingData.php"] = 10,
            ["PostShortMemoryAssessmentJuniorData.php"] = 121, ["PostLongMemoryAssessmentJuniorData.php"] = 122,
        };

        void MapInsight()
        {
            foreach (var upload in UploadPaths)
                Map("Insight/Results_Collectors/Assessment_Post/" + upload.Key, r => PostInsightData(r, upload.Value), writes: true);
            Map("Insight/UpdateCurrentInsightState.php", UpdateCurrentInsightState, writes: true);
            Map("Insight/GetCurrentInsightState.php", GetCurrentInsightState);
            Map("Insight/DeleteCurrentInsightState.php", r => { r.Member.insightStates.Clear(); return "1"; }, writes: true);
            Map("MemberProfile/UpdateInsightNumber.php", UpdateInsightNumber, writes: true);
            Map("Insight/MissedInsightCheck.php", MissedInsightCheck);
            Map("Insight/GetInsightAssessmentSanityNumber.php", GetInsightAssessmentSanityNumber);
            Map("Insight/HasUserDoneReadingAssessment.php", r => r.Member.insightUploads.Any(u => u.assessment == 10) ? "1" : "0");
            Map("Insight/CollectSAQuestions.php", r => Json(Data.selfAssessmentQuestions), member: false);
            Map("Insight/GetPreviousSelfAssessmentResults.php", GetPreviousSelfAssessmentResults);
        }

        string PostInsightData(Request r, int assessment)
        {
            if (!r.Has("insightNumber") || r["json"] == null) return MissingParameters;
            r.Member.insightUploads.Add(new InsightUpload
            {
                insightNumber = r.Int("insightNumber"),
                assessment = assessment,
                json = r["json"],
                highestForward = r["highestForward"],
                highestReverse = r["highestReverse"],
                device = r.Member.profile.previousDevice,
                input = r.Member.profile.previousInput,
                received = r.Now,
            });
            return r.Member.insightUploads.Count.ToString();
        }

        string UpdateCurrentInsightState(Request r)
        {
            if (!r.Has("screenNumber", "assessmentNumber")) return MissingParameters;
            r.Member.insightStates[(r["insightNumber"] ?? r.Member.profile.currentInsightNumberVanity.ToString())] =
                new InsightPlace { currentScreen = r["screenNumber"], currentAssessment = r["assessmentNumber"] };
            return "1";
        }

        /// <summary>Where the member left this insight; both fields null when they have not started it.</summary>
        string GetCurrentInsightState(Request r)
        {
            r.Member.insightStates.TryGetValue(r["insightNumber"] ?? r.Member.profile.currentInsightNumberVanity.ToString(), out InsightPlace place);
            return Json(new { currentScreen = place?.currentScreen, currentAssessment = place?.currentAssessment });
        }

        /// <summary>Both insight numbers move on and the app's general-information list is kept; the insight counts as finished now.</summary>
        string UpdateInsightNumber(Request r)
        {
            if (!r.Has("insightNumber", "insightNumberVanity")) return MissingParameters;
            Profile p = r.Member.profile;
            p.currentInsightNumber = r.Int("insightNumber");
            p.currentInsightNumberVanity = r.Int("insightNumberVanity");
            if (r["generalJSON"] != null && r["generalJSON"] != "null") p.generalInformation = r["generalJSON"];
            p.lastInsightDate = r.Now;
            return "1";
        }

        /// <summary>
        /// The next insight falls due insightIntervalDays after the previous one's due date; it
        /// counts as missed once more than insightGraceDays overdue (the first insight is never
        /// "missed": the member needs it to start). The insight numbers are the kept ones.
        /// </summary>
        string MissedInsightCheck(Request r)
        {
            Account a = r.Member;
            DateTime due = MemberRules.InsightDue(Data, a);
            int sinceDue = (r.Now.Date - due).Days;
            int overdue = Math.Max(0, sinceDue);
            return Json(new
            {
                processed = true,
                insightDueDateChecked = due.ToString(MemberRules.DateFormat, System.Globalization.CultureInfo.InvariantCulture),
                daysSinceLastDueDate = sinceDue,
                daysOverdue = overdue,
                missedInsight = a.profile.currentInsightNumberVanity > 0 && overdue > Data.insightGraceDays,
                insightWindowsNotDoneInsight = overdue / Math.Max(1, Data.insightIntervalDays),
                currentInsightNumber = a.profile.currentInsightNumber,
                currentInsightNumberVanity = a.profile.currentInsightNumberVanity,
            });
        }

        /// <summary>
        /// The index, in the app's scene order for this member, of the first assessment of that
        /// insight with no upload yet (the last index once all are uploaded, since the app indexes
        /// its scene list with it).
        /// </summary>
        string GetInsightAssessmentSanityNumber(Request r)
        {
            if (!r.Has("insightNumberToCheck")) return MissingParameters;
            int insight = r.Int("insightNumberToCheck");
            List<int> order = MemberRules.InsightAssessments(r.Member, r["doneReadingAssessment"] != "0");
            int index = order.FindIndex(kind => !r.Member.insightUploads.Any(u => u.insightNumber == insight && u.assessment == kind));
            if (index < 0) index = order.Count - 1;
            return Json(new { insightSanityAssessmentIndexNeeded = index, insightAssessmentNameIdentifier = MemberRules.SceneNames[order[index]] });
        }

        /// <summary>SAuid -> the member's latest answer to each kept question (-1 if never answered, which marks no answer in the app).</summary>
        string GetPreviousSelfAssessmentResults(Request r)
        {
            var answers = new Dictionary<string, int>();
            foreach (InsightUpload upload in r.Member.insightUploads.Where(u => u.assessment == 3))
                foreach (var answer in MemberRules.Answers(upload)) answers[answer.Key] = answer.Value;
            return Json(Data.selfAssessmentQuestions.ToDictionary(q => q.SAuid, q => answers.TryGetValue(q.SAuid, out int score) ? score : -1));
        }
    }
}
