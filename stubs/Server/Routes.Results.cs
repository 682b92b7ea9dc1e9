// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file answers the results screens from the kept insight uploads: one bar
// (tag) per result category, scored as MemberRules.Score says, per insight number.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StandIn
{
    sealed partial class Routes
    {
        const string NoUser = "RESULTS_ERROR_NO_USER";

        void MapResults()
        {
            Map("Insight/Results_Collectors/GetOverviewResults.php", GetOverviewResults, member: false);
            Map("Insight/Results_Collectors/GetSubcategoryResults.php", GetSubcategoryResults, member: false);
            Map("Insight/Results_Collectors/GetAdditionalRawResultsData.php", GetAdditionalRawResultsData, member: false);
            Map("Insight/Results_Collectors/GetSelfAssessmentComparisonResults.php", GetSelfAssessmentComparisonResults, member: false);
        }

        /// <summary>A category's score for each insight number that has one, in insight order (from the uploads it is scored from for the member's app type).</summary>
        SortedDictionary<int, (double score, InsightUpload upload)> Scores(Account a, ResultCategory category)
        {
            var scores = new SortedDictionary<int, (double, InsightUpload)>();
            var from = category.AssessmentsFor(a.appType).ToList();
            foreach (InsightUpload upload in MemberRules.LatestUploads(a).Where(u => from.Contains(u.assessment)))
                if (MemberRules.Score(upload) is double score) scores[upload.insightNumber] = (score, upload);
            return scores;
        }

        Dictionary<string, string> Localisation(IEnumerable<ResultCategory> categories, params (string key, string value)[] titles)
        {
            var info = titles.ToDictionary(t => t.key, t => t.value);
            foreach (ResultCategory category in categories) info[category.tag] = category.number.ToString();
            return info;
        }

        /// <summary>
        /// For each category with a score: [initial (first insight), latest, best, low target, high
        /// target, 1 if the best reaches the high target, title section]. Empty when nothing is
        /// scored yet.
        /// </summary>
        string GetOverviewResults(Request r)
        {
            if (r.Member == null) return NoUser;
            var bars = new Dictionary<string, List<float>>();
            var order = new List<string>();
            foreach (ResultCategory category in Data.resultCategories.OrderBy(c => c.titleIndex).ThenBy(c => c.number))
            {
                var scores = Scores(r.Member, category).Values.Select(s => (float)s.score).ToList();
                if (scores.Count == 0) continue;
                float best = scores.Max();
                bars[category.tag] = new List<float> { scores[0], scores[scores.Count - 1], best, category.lowTarget, category.highTarget, best >= category.highTarget ? 1 : 0, category.titleIndex };
                order.Add(category.tag);
            }
            return Json(new
            {
                barScoreValues = bars,
                localiseInfo = Localisation(Data.resultCategories, ("overview_display_title", "insight_results_sectionX_title"), ("overview_title", "insight_results_categoryX_title")),
                order = order,
                lastInsightDate = LastUploadDate(r.Member),
                numberOfTitleSections = order.Count == 0 ? 0 : order.Max(tag => Data.resultCategories.First(c => c.tag == tag).titleIndex),
            });
        }

        string LastUploadDate(Account a) => a.insightUploads.Count == 0 ? "" : Sql(a.insightUploads.Max(u => u.received));

        /// <summary>
        /// One page of a category's history. The member's scored insights are numbered 0, 1, 2...
        /// in insight order; "limits" [first, last] picks the page. Insight numbers are shown
        /// counting from 1; commitment, device and input come from the app's general-information
        /// entry for that insight.
        /// </summary>
        string GetSubcategoryResults(Request r)
        {
            if (r.Member == null) return NoUser;
            List<int> limits;
            List<string> tags;
            try
            {
                limits = JsonSerializer.Deserialize<List<int>>(r["limits"] ?? "");
                tags = JsonSerializer.Deserialize<List<string>>(r["tags"] ?? "");
            }
            catch (JsonException) { return MissingParameters; }
            if (limits == null || limits.Count < 2 || tags == null || tags.Count == 0) return MissingParameters;

            List<ResultCategory> categories = Data.resultCategories.Where(c => tags.Contains(c.tag)).ToList();
            var perCategory = categories.ToDictionary(c => c.tag, c => Scores(r.Member, c));
            List<int> insights = perCategory.Values.SelectMany(s => s.Keys).Distinct().OrderBy(n => n).ToList();
            List<GeneralEntry> general = GeneralEntries(r.Member);

            var indices = new List<int>();
            var numbers = new List<int>();
            var dates = new List<string>();
            var commitments = new List<int>();
            var devices = new List<int>();
            var inputs = new List<int>();
            var scores = tags.ToDictionary(tag => tag, tag => new List<float>());
            for (int index = Math.Max(0, limits[0]); index <= limits[1] && index < insights.Count; index++)
            {
                int insight = insights[index];
                InsightUpload upload = perCategory.Values.Where(s => s.ContainsKey(insight)).Select(s => s[insight].upload).First();
                GeneralEntry entry = general.FirstOrDefault(g => g.insightNumber == insight);
                indices.Add(index);
                numbers.Add(insight + 1);
                dates.Add(upload.received.ToString(MemberRules.DateFormat, System.Globalization.CultureInfo.InvariantCulture));
                commitments.Add(entry?.commitment ?? MemberRules.Commitment(r.Member, upload.received, Data.insightIntervalDays));
                devices.Add(int.TryParse(entry?.device ?? upload.device, out int device) ? device : 0);
                inputs.Add(int.TryParse(entry?.input ?? upload.input, out int input) ? input : 0);
                foreach (string tag in tags)
                    scores[tag].Add(perCategory.TryGetValue(tag, out var s) && s.TryGetValue(insight, out var value) ? (float)value.score : 0);
            }
            int pageSize = Math.Max(1, limits[1] - limits[0] + 1);
            return Json(new
            {
                indicesForNos = indices,
                insightNumbers = numbers,
                scores = scores,
                dates = dates,
                commitments = commitments,
                device_info = devices,
                input_info = inputs,
                specificTags = string.Join(",", tags),
                localiseInfo = Localisation(Data.resultCategories, ("skill_title", "insight_results_categoryX_title"), ("skill_desc", "insight_results_categoryX_desc"), ("videoLink", "insight_results_categoryX_video")),
                maxPagesForUser = Math.Max(1, (insights.Count + pageSize - 1) / pageSize),
                lastInsightDate = LastUploadDate(r.Member),
                limitsUsed = limits,
            });
        }

        sealed class GeneralEntry
        {
            public int insightNumber { get; set; }
            public string device { get; set; }
            public string input { get; set; }
            public int commitment { get; set; }
        }

        static List<GeneralEntry> GeneralEntries(Account a)
        {
            try
            {
                return JsonSerializer.Deserialize<List<GeneralEntry>>(a.profile.generalInformation, AnswerOptions) ?? new List<GeneralEntry>();
            }
            catch (Exception) { return new List<GeneralEntry>(); }
        }

        /// <summary>
        /// The best (lowest) mean response time over the member's attention uploads, when there is
        /// one; the server keeps no category text or learning style, so those say "NOT_SET_YET".
        /// </summary>
        string GetAdditionalRawResultsData(Request r)
        {
            if (r.Member == null) return NoUser;
            var values = new Dictionary<string, float>();
            var times = MemberRules.LatestUploads(r.Member).Where(u => u.assessment == 1).Select(MemberRules.MeanResponseTime).Where(t => t.HasValue).ToList();
            if (times.Count > 0) values["best_response_time"] = (float)times.Min().Value;
            return Json(new
            {
                additionalRawValueData = values,
                additionalTextData = new Dictionary<string, string> { ["response_time_category_text"] = "NOT_SET_YET", ["learning_style"] = "NOT_SET_YET" },
            });
        }

        /// <summary>
        /// For each tag: the self-assessment questions of that type the member answered, and for
        /// each "first,latest" answer (just "first" after one self-assessment).
        /// </summary>
        string GetSelfAssessmentComparisonResults(Request r)
        {
            if (r.Member == null) return NoUser;
            List<string> tags;
            try { tags = JsonSerializer.Deserialize<List<string>>(r["tags"] ?? ""); }
            catch (JsonException) { return MissingParameters; }
            if (tags == null) return MissingParameters;

            List<InsightUpload> selfAssessments = MemberRules.LatestUploads(r.Member).Where(u => u.assessment == 3).ToList();
            if (selfAssessments.Count == 0) return "RESULTS_ERROR_NO_SELF_ASSESSMENT";
            InsightUpload first = selfAssessments[0];
            InsightUpload latest = selfAssessments[selfAssessments.Count - 1];
            var firstAnswers = MemberRules.Answers(first);
            var latestAnswers = MemberRules.Answers(latest);

            var uids = new Dictionary<string, List<string>>();
            var answers = new Dictionary<string, List<string>>();
            foreach (string tag in tags)
            {
                uids[tag] = new List<string>();
                answers[tag] = new List<string>();
                foreach (SAQuestion question in Data.selfAssessmentQuestions.Where(q => q.questionType == tag))
                {
                    var given = new List<int>();
                    if (firstAnswers.TryGetValue(question.SAuid, out int a1)) given.Add(a1);
                    if (latest != first && latestAnswers.TryGetValue(question.SAuid, out int a2)) given.Add(a2);
                    if (given.Count == 0) continue;
                    uids[tag].Add(question.SAuid);
                    answers[tag].Add(string.Join(",", given));
                }
            }
            var insightNumbers = new List<int> { first.insightNumber };
            if (latest != first) insightNumbers.Add(latest.insightNumber);
            return Json(new
            {
                firstAndLatestInsightNos = insightNumbers,
                SAuids = uids,
                SAscores = answers,
                specificTags = string.Join(",", tags),
                localiseInfo = Localisation(Data.resultCategories.Where(c => tags.Contains(c.tag)), ("skill_title", "insight_results_categoryX_title")),
                lastInsightDate = LastUploadDate(r.Member),
            });
        }
    }
}
