// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file answers the exercise sessions (picker, activity data, schedule,
// boosts, ratings, hurt strikes), the dashboard figures computed from the ratings, experience,
// badges and goals.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn
{
    sealed partial class Routes
    {
        void MapActivity()
        {
            Map("Activity/ExercisePicker/ExercisePicker.php", ExercisePicker, writes: true);
            Map("Activity/GetActivityData.php", GetActivityData, writes: true);
            Map("Activity/GetActivitySchedule.php", GetActivitySchedule);
            Map("Activity/AreOblavanBoostsActive.php", AreOblavanBoostsActive);
            Map("Activity/UpdateSeenOblavanBoost.php", r => (r.Member.profile.seenOblavanBoost = r.Int("seenOblavanBoost", 1)).ToString(), writes: true);
            Map("Activity/SubmitActivityRating.php", SubmitActivityRating, writes: true);
            Map("Activity/RetrieveActivityRating.php", RetrieveActivityRating);
            Map("Activity/GetActivityLevels.php", r => Json(new
            {
                D = MemberRules.Level(Data, r.Member, "D"),
                F = MemberRules.Level(Data, r.Member, "F"),
                S = MemberRules.Level(Data, r.Member, "S"),
            }));
            Map("Activity/RatingHurtStrikes/GetRatingHurtStrikesInfo.php", GetRatingHurtStrikesInfo);
            Map("Activity/RatingHurtStrikes/UpdateRatingHurtStrikesInfo.php", UpdateRatingHurtStrikesInfo, writes: true);
            Map("Activity/RatingHurtStrikes/AddNewRatingHurtStrikesRowAfterRestart.php", AddNewRatingHurtStrikesRow, writes: true);
            Map("Activity/get-commitment-data.php", r => MemberRules.Commitment(r.Member, r.Now, r.Int("days")).ToString());
            Map("Activity/get-progress-data.php", r => MemberRules.TodaysProgress(r.Member, r.Now, r.Int("noOfExcercisesPerDay", 4)).ToString());
            Map("Activity/get-daystoinsight-data.php", r => MemberRules.DaysToInsight(Data, r.Member, r.Now).ToString());
            Map("Activity/GetCurrentStreak.php", r => MemberRules.Streak(r.Member, r.Now).ToString());
            Map("Activity/GetDaysDoneInTimeframe.php", r => r.Has("windowDays", "numExercisesPerDay")
                ? MemberRules.DaysDone(r.Member, r.Now, r.Int("windowDays"), r.Int("numExercisesPerDay")).ToString()
                : MissingParameters);
            Map("Activity/GetWeeklyCommitmentData.php", GetWeeklyCommitmentData);
            Map("MemberProfile/GetExperienceAwarded.php", GetExperienceAwarded);
            Map("MemberProfile/AddXP.php", AddXP, writes: true);
            Map("MemberProfile/GetExperienceData.php", GetExperienceData);
            Map("Badges/GetBadgeProcessingData.php", r => Json(Data.badges), member: false);
            Map("Badges/GetBadgeCollection.php", r => Json(r.Member.badges.Select(b => new { id = b.id, dateAdded = Sql(b.dateAdded), viewed = b.viewed })));
            Map("Badges/UpdateBadgeCollection.php", UpdateBadgeCollection, writes: true);
            Map("Badges/UpdateBadgesViewed.php", r => { r.Member.badges.ForEach(b => b.viewed = 1); return "1"; }, writes: true);
            Map("Goals/GetGoalCategories.php", r => Json(Data.goalCategories), member: false);
            Map("Goals/AddGoal.php", AddGoal, writes: true);
            Map("Goals/GetGoals.php", GetGoals);
            Map("Goals/UpdateGoal.php", UpdateGoal, writes: true);
        }

        /// <summary>Chooses the member's exercises once a day: a new pick (ID and GUID) for today.</summary>
        string ExercisePicker(Request r)
        {
            ActivityPick pick = r.Member.activity;
            if (pick.guid == null || pick.pickedDate.Date != r.Now.Date)
            {
                pick.id++;
                pick.guid = Guid.NewGuid().ToString();
                pick.pickedDate = r.Now.Date;
            }
            return pick.id.ToString();
        }

        /// <summary>
        /// Each kind's exercise IDs, easiest first, and how many ratings the member has given that
        /// kind: the app moves one exercise along the list for every numRatingsForUpdate ratings.
        /// </summary>
        string GetActivityData(Request r)
        {
            Account a = r.Member;
            if (a.activity.guid == null) ExercisePicker(r);
            List<string> Ids(string kind) => Data.exercises.TryGetValue(kind, out List<string> ids) && ids.Count > 0 ? ids : new List<string> { "0" };
            int dLevel = MemberRules.Level(Data, a, "D"), fLevel = MemberRules.Level(Data, a, "F"), sLevel = MemberRules.Level(Data, a, "S");
            return Json(new
            {
                id = a.activity.id,
                guid = a.activity.guid,
                exerciseD_IDs = string.Join(",", Ids("D")),
                exerciseF_IDs = string.Join(",", Ids("F")),
                exerciseS_IDs = string.Join(",", Ids("S")),
                exerciseD_AltIDs = string.Join(",", MemberRules.Alternatives(Ids("D"))),
                exerciseF_AltIDs = string.Join(",", MemberRules.Alternatives(Ids("F"))),
                exerciseS_AltIDs = string.Join(",", MemberRules.Alternatives(Ids("S"))),
                DLevel = dLevel,
                FLevel = fLevel,
                SLevel = sLevel,
                numRatingsForUpdate = Math.Max(1, Data.ratingsPerLevel),
                scheduleID = int.TryParse(a.scheduleId, out int schedule) ? schedule : 1,
                seenOblavanBoost = a.profile.seenOblavanBoost,
                numDRatingsSubmitted = MemberRules.RatingsOfKind(a, "D"),
                numFRatingsSubmitted = MemberRules.RatingsOfKind(a, "F"),
                numSRatingsSubmitted = MemberRules.RatingsOfKind(a, "S"),
                exerciseDLevelGUID = MemberRules.LevelGuid(a, "D", dLevel),
                exerciseFLevelGUID = MemberRules.LevelGuid(a, "F", fLevel),
                exerciseSLevelGUID = MemberRules.LevelGuid(a, "S", sLevel),
            });
        }

        /// <summary>
        /// The schedule the app asks for: the scheduleID GetActivityData gave it. The app cannot run a
        /// session on an empty schedule, so an unknown ID is refused (the app retries, then offers a retry).
        /// </summary>
        string GetActivitySchedule(Request r) =>
            Data.schedules.TryGetValue(r["ActivityScheduleID"] ?? "", out List<string> days) ? Json(days) : throw new Refusal(404, "NO_SCHEDULE");

        /// <summary>"1,0"-style: an activity's boost (a mental task on top) is on once the member has rated that exercise ratingsBeforeBoost times.</summary>
        string AreOblavanBoostsActive(Request r)
        {
            string Boost(string id) => r.Member.ratings.Count(x => x.codeID == id) >= Data.ratingsBeforeBoost ? "1" : "0";
            return Boost(r["activityID1"]) + "," + Boost(r["activityID2"]);
        }

        string SubmitActivityRating(Request r)
        {
            if (!r.Has("codeID", "rating")) return MissingParameters;
            DateTime.TryParse(r["timeStamp"], out DateTime stamp);
            r.Member.ratings.Add(new Rating
            {
                timeStamp = stamp.Year > 1 ? stamp : r.Now,
                startDateTime = r["startDateTime"],
                submissionDateTime = r["submissionDateTime"],
                sessionNumber = r.Int("sessionNumber"),
                codeID = r["codeID"],
                level = r.Int("level"),
                difficulty = r.Int("difficulty"),
                rating = (float)r.Number("rating"),
                oblavanDay = r.Int("oblavanDay"),
                deviceModel = r["deviceModel"],
                exerciseLevelGUID = r["exerciseLevelGUID"],
                oblavanBoostOn = r.Int("oblavanBoostOn"),
                received = r.Now,
            });
            return r.Member.ratings.Count.ToString();
        }

        /// <summary>Every stored rating's time, oldest first ("[]" when there are none, which the app checks for); the app reads nothing else.</summary>
        string RetrieveActivityRating(Request r) => Json(r.Member.ratings.OrderBy(x => x.timeStamp).Select(x => new { timeStamp = Sql(x.timeStamp) }));

        string GetRatingHurtStrikesInfo(Request r)
        {
            StrikeRow row = MemberRules.CurrentStrikes(r.Member);
            return Json(new
            {
                strike_guid = row.strike_guid,
                lock_status = MemberRules.LockStatus(Data, r.Member),
                strike_json = Json(row.entries),
                strike_count = row.entries.Count,
            });
        }

        string UpdateRatingHurtStrikesInfo(Request r)
        {
            if (!r.Has("ratingExerciseCode", "ratingSessionNumber")) return MissingParameters;
            StrikeRow row = MemberRules.CurrentStrikes(r.Member);
            row.entries.Add(new StrikeEntry { exCode = r["ratingExerciseCode"], sessionNumber = r.Int("ratingSessionNumber"), deviceDate = r["deviceDate"] ?? Sql(r.Now) });
            return row.entries.Count.ToString();
        }

        /// <summary>A member at lock status 2 may self-certify and start a new row of strikes; otherwise nothing changes ("0").</summary>
        string AddNewRatingHurtStrikesRow(Request r)
        {
            if (MemberRules.LockStatus(Data, r.Member) != 2) return "0";
            r.Member.strikes.Add(new StrikeRow { strike_guid = Guid.NewGuid().ToString(), started = r.Now });
            return "1";
        }

        /// <summary>
        /// One date per rated exercise (the app counts two per session), and the first rating's
        /// date ("NO_DATE" if none). trimExtraDates "1" keeps only the last eight days.
        /// </summary>
        string GetWeeklyCommitmentData(Request r)
        {
            List<Rating> ratings = r.Member.ratings.OrderBy(x => x.timeStamp).ToList();
            IEnumerable<Rating> listed = r["trimExtraDates"] == "1" ? ratings.Where(x => x.timeStamp.Date >= r.Now.Date.AddDays(-7)) : ratings;
            return Json(new
            {
                dates = listed.Select(x => Sql(x.timeStamp)).ToList(),
                firstActivityDate = ratings.Count == 0 ? "NO_DATE" : Sql(ratings[0].timeStamp),
            });
        }

        /// <summary>xpPerExercise times the bonus of the member's streak.</summary>
        string GetExperienceAwarded(Request r)
        {
            double bonus = MemberRules.StreakBonus(Data, MemberRules.Streak(r.Member, r.Now));
            return Json(new { experienceAwardedForExercise = Data.xpPerExercise * bonus, oblavanStreakBonus = bonus });
        }

        string AddXP(Request r)
        {
            if (!r.Has("xpToAdd")) return MissingParameters;
            r.Member.profile.experience += Math.Max(0, r.Number("xpToAdd"));
            return r.Member.profile.experience.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The member's XP level now, and before the session's experienceAwarded was added.</summary>
        string GetExperienceData(Request r)
        {
            double total = r.Member.profile.experience;
            var now = MemberRules.XpLevel(Data, total);
            var before = MemberRules.XpLevel(Data, total - Math.Max(0, r.Number("experienceAwarded")));
            return Json(new
            {
                noOfLevels = Data.numberOfLevels,
                currentLevel = now.level,
                currentExperienceProgress = now.progress,
                currentLevelBoundary = now.boundary,
                totalExperience = total,
                levelBeforeSession = before.level,
                experienceProgressBeforeSession = before.progress,
                boundaryBeforeSession = before.boundary,
            });
        }

        /// <summary>
        /// Awards every badge whose condition the member now meets, each with the rewards-type
        /// dashboard notification the app's home screen shows (its pip and popup); answers how
        /// many were new.
        /// </summary>
        string UpdateBadgeCollection(Request r)
        {
            Account a = r.Member;
            int targetsReached = 0;
            if (!string.IsNullOrEmpty(r["targetInformationJSON"]))
            {
                try
                {
                    if (JsonNode.Parse(r["targetInformationJSON"]) is JsonArray targets)
                        targetsReached = targets.Count(t => MemberRules.Number(MemberRules.Text(t, "best")) >= MemberRules.Number(MemberRules.Text(t, "lowTarget")));
                }
                catch (JsonException) { }
            }

            int awarded = 0;
            foreach (BadgeDefinition badge in Data.badges.OrderBy(b => b.badgeType == "mystery"))
            {
                if (a.badges.Any(b => b.id == badge.id) || !int.TryParse(badge.condition, out int needed)) continue;
                int reached = badge.badgeType switch
                {
                    "sessions" => a.ratings.Count,
                    "streak" => MemberRules.Streak(a, r.Now),
                    "level" => MemberRules.XpLevel(Data, a.profile.experience).level,
                    "insight" => a.profile.currentInsightNumberVanity,
                    "target" => targetsReached,
                    "mystery" => a.badges.Count,
                    _ => -1,
                };
                if (reached < needed) continue;
                a.badges.Add(new EarnedBadge { id = badge.id, dateAdded = r.Now, viewed = 0 });
                a.dashboardNotifications.Add(BadgeNotification(a, badge, r.Now));
                awarded++;
            }
            return awarded.ToString();
        }

        /// <summary>The rewards notification of one awarded badge (content_id is the badge's id).</summary>
        static DashboardNotification BadgeNotification(Account a, BadgeDefinition badge, DateTime now) => new DashboardNotification
        {
            id = a.dashboardNotifications.Select(n => n.id).DefaultIfEmpty(0).Max() + 1,
            notification_guid = Guid.NewGuid().ToString(),
            type = "rewards",
            content_id = badge.id,
            datetimeadded_servertime = now,
            title = "New badge",
            body_text = "You have earned a new badge. See it with your other rewards.",
            action_button_text = "See rewards",
            dismiss_button_text = "Not now",
        };

        /// <summary>A new goal starts its history at 0, and is open until date_complete moves off the app's invalid date (1955-11-05).</summary>
        string AddGoal(Request r)
        {
            if (!r.Has("goal_area")) return MissingParameters;
            var goal = new GoalData
            {
                goal_id = Guid.NewGuid().ToString(),
                goal_number = r.Int("goal_number"),
                goal_area = r["goal_area"],
                description = r["description"] ?? "",
                date_set = r.Now,
                date_complete = new DateTime(1955, 11, 5),
                history_json = Json(new[] { new { date = Sql(r.Now), value = 0 } }),
            };
            r.Member.goals.Add(goal);
            return goal.goal_id;
        }

        /// <summary>The member's goals that are not deleted.</summary>
        string GetGoals(Request r) => Json(r.Member.goals.Where(g => !g.is_deleted).Select(g => new
        {
            goal_number = g.goal_number,
            goal_id = g.goal_id,
            date_set = Sql(g.date_set),
            date_complete = Sql(g.date_complete),
            is_deleted = g.is_deleted,
            goal_area = g.goal_area,
            history_json = g.history_json,
            description = g.description,
        }));

        string UpdateGoal(Request r)
        {
            GoalData goal = r.Member.goals.FirstOrDefault(g => g.goal_id == r["goal_id"]);
            if (goal == null) return MissingParameters;
            if (r["is_deleted"] == "1")
            {
                goal.is_deleted = true;
                return "1";
            }
            if (r["history"] != null) goal.history_json = r["history"];
            if (DateTime.TryParse(r["date_complete"], out DateTime complete)) goal.date_complete = complete;
            return "1";
        }
    }
}
