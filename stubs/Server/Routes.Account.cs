// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file answers the login, the version check, the member's profile, course
// and order state, EULA and disclaimer, app links, localisation text and the server message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace StandIn
{
    sealed partial class Routes
    {
        void MapAccount()
        {
            Map("checkLogin_MelnetraEncryption.php", CheckLogin, member: false, writes: true);
            Map("checkUpdateVersion.php", r => string.IsNullOrEmpty(Data.versionCheck) ? "1" : Data.versionCheck, member: false);
            Map("MemberProfile/GetMemberProfile_MelnetraEncryption.php", r => Crypto_MELNETRA.ENCRYPT(Json(MemberProfile(r.Member, r.Now))));
            Map("MemberProfile/UpdateMemberProfile.php", UpdateMemberProfile, writes: true);
            Map("MemberProfile/UpdateEquipmentMode.php", UpdateEquipmentMode, writes: true);
            Map("MemberProfile/UpdateMemberStreak.php", UpdateMemberStreak, writes: true);
            Map("MemberProfile/UpdateLastExerciseDay.php", UpdateLastExerciseDay, writes: true);
            Map("MemberProfile/IsExerciseTester.php", r => r.Member.exerciseTester ? "1" : "0");
            Map("MemberProfile/FinishLogin.php", FinishLogin, writes: true);
            Map("MemberProfile/RefreshHasPaid.php", r => r.Member.hasPaid);
            Map("CourseData/GetAccountTypeInfo.php", r => Json(new { account_type = r.Member.accountType, referring_url = r.Member.referringUrl, dateAdded = Sql(r.Member.dateAdded) }));
            Map("CourseData/GetCourseInfo.php", r => Json(new
            {
                current = CourseInfo(r.Member, r.Member.currentCourse),
                next = CourseInfo(r.Member, r.Member.nextCourse),
                next_product_guid = NextProductGuid(r.Member),
                maintenance_start_date = r.Member.maintenanceStartDate,
            }));
            Map("CourseData/StartNextCourse.php", StartNextCourse, writes: true);
            Map("CourseData/GetDaysOnCourse.php", r => Json(new
            {
                days_on_course = MemberRules.DaysOnCourse(r.Member, r.Now),
                days_on_course_vanity = MemberRules.VanityDays(r.Member, r.Now),
                // Days since the last finished insight (or since the first course start).
                days_on_insight_assessment = MemberRules.DaysSinceLastInsight(r.Member, r.Now),
            }));
            Map("CourseData/GetUserOrderStartState.php", r => r.Member.orderStartState.ToString());
            Map("CourseData/UpdateUserOrderStartState.php", UpdateUserOrderStartState, writes: true);
            Map("CourseData/GetExtensionLevelThreshold.php", r => r.Member.extensionLevelThreshold.ToString());
            Map("CourseData/GetCurrentOblavanDayNew.php", r => MemberRules.CurrentOblavanDay(r.Member, r.Now).ToString());
            Map("EULA/eulaAgreed.php", r => Agree(r, eula: true), writes: true);
            Map("EULA/disclaimerAgreed.php", r => Agree(r, eula: false), writes: true);
            Map("EULA/GetEULADisclaimerData.php", r => Json(Data.eula), member: false);
            Map("Links/GetAppLinks.php", GetAppLinks, member: false);
            Map("TextFiles/LoadLocalisationText.php", LoadLocalisationText, member: false);
            Map("Notifications/GetServerMessage.php", r => Data.serverMessage ?? "", member: false);
        }

        /// <summary>
        /// The token is the app's Crypto_MELNETRA of {username, password} with password =
        /// Md5Sum(plain password + secretKey); the reply is encrypted the same way: "failed", or
        /// the member's UserInfo.
        /// </summary>
        string CheckLogin(Request r)
        {
            string username = null, hash = null;
            try
            {
                JsonNode token = JsonNode.Parse(Crypto_MELNETRA.DECRYPT(r["loginToken"] ?? "").Trim(' ', '\t', '\r', '\n', '\0'));
                username = MemberRules.Text(token, "username");
                hash = MemberRules.Text(token, "password");
            }
            catch (Exception) { }

            Account a = m_Store.Find(username);
            if (a == null || hash == null || !string.Equals(Md5(a.password + m_SecretKey), hash, StringComparison.OrdinalIgnoreCase))
                return Crypto_MELNETRA.ENCRYPT("failed");
            if (a.loginStatus != "true")
                return Crypto_MELNETRA.ENCRYPT(Json(new { loginSuccess = a.loginStatus, username = a.username }));

            a.accessToken = Guid.NewGuid().ToString("N");
            a.authToken = Guid.NewGuid().ToString("N");
            return Crypto_MELNETRA.ENCRYPT(Json(UserInfo(a, r.Now)));
        }

        object UserInfo(Account a, DateTime now) => new
        {
            loginSuccess = "true",
            // The previous login: FinishLogin.php records this one once the app has used it.
            lastLogin = Sql(a.lastLogin),
            username = a.username,
            firstName = a.firstName,
            lastName = a.lastName,
            gender = a.gender,
            next_product_guid = NextProductGuid(a),
            maintenance_start_date = a.maintenanceStartDate,
            currentCourseInfo = CourseInfo(a, a.currentCourse),
            nextCourseInfo = CourseInfo(a, a.nextCourse),
            eulaAgreed = Agreed(a.eulaVersion, Data.eula.eulaVersion),
            disclaimerAgreed = Agreed(a.disclaimerVersion, Data.eula.disclaimerVersion),
            guid = a.guid,
            memberProfile = MemberProfile(a, now),
            userAppType = ServerAppType(a.appType),
            hasPaid = a.hasPaid,
            account_origin = a.accountOrigin,
            member_type = a.memberType,
            isFranchiseAddedUser = a.franchiseAdded,
            simplifiedInsightRequired = a.simplifiedInsightRequired,
            oblavanLoginAccessToken = a.accessToken,
            oblavanLoginAuthToken = a.authToken,
        };

        /// <summary>The server's app-type code that the app's CheckLogin turns back into the app's number (it swaps 1 and 2, and maps 0 to 3, 6 to 4, 7 to 5).</summary>
        static string ServerAppType(string appType) => appType switch
        {
            "1" => "2",
            "2" => "1",
            "3" => "0",
            "4" => "6",
            "5" => "7",
            _ => appType,
        };

        object MemberProfile(Account a, DateTime now) => new
        {
            firstName = a.firstName,
            lastName = a.lastName,
            experience = a.profile.experience.ToString(System.Globalization.CultureInfo.InvariantCulture),
            currentOblavanDay = MemberRules.CurrentOblavanDay(a, now),
            currentInsightNumber = a.profile.currentInsightNumber,
            currentInsightNumberVanity = a.profile.currentInsightNumberVanity,
            currentOblavanStreak = MemberRules.Streak(a, now),
            todaysExerciseCount = a.profile.todaysExerciseCount,
            tutorialStep = a.profile.tutorialStep,
            previousDevice = a.profile.previousDevice,
            previousInput = a.profile.previousInput,
            lastInsightDate = Sql(a.profile.lastInsightDate),
            generalInfomation = a.profile.generalInformation,
            equipmentMode = a.profile.equipmentMode,
            dLevel = MemberRules.Level(Data, a, "D").ToString(),
            fLevel = MemberRules.Level(Data, a, "F").ToString(),
            sLevel = MemberRules.Level(Data, a, "S").ToString(),
        };

        static object CourseInfo(Account a, Course c) => c == null ? null : new
        {
            id = c.id,
            product_guid = c.productGuid,
            user_guid = a.guid,
            order_guid = c.orderGuid,
            date_ordered_orig = Sql(c.dateOrdered),
            date_ordered = Sql(c.dateOrdered),
            start_date = Sql(c.startDate),
            active = c.active,
            name = c.name,
            duration = c.duration,
            price = c.price,
            onHold = c.onHold,
            extension = c.extension,
            maintenance = c.maintenance,
        };

        static string NextProductGuid(Account a) => a.nextProductGuid ?? a.nextCourse?.productGuid;

        /// <summary>
        /// Keeps the posted profile. The insight numbers only ever go up here: UpdateInsightNumber.php
        /// moves them, and the app posts its older copy of them after finishing an insight.
        /// </summary>
        string UpdateMemberProfile(Request r)
        {
            Profile p = r.Member.profile;
            p.currentInsightNumber = Math.Max(p.currentInsightNumber, r.Int("currentInsightNumber"));
            p.currentInsightNumberVanity = Math.Max(p.currentInsightNumberVanity, r.Int("currentInsightNumberVanity"));
            if (r["todaysExerciseCount"] != null)
            {
                p.todaysExerciseCount = r.Int("todaysExerciseCount");
                p.todaysExerciseCountDate = r.Now.Date;
            }
            p.postedStreak = r.Int("currentOblavanStreak", p.postedStreak);
            if (r["tutorialStep"] != null) p.tutorialStep = r["tutorialStep"];
            if (r["previousDevice"] != null) p.previousDevice = r["previousDevice"];
            if (r["previousInput"] != null) p.previousInput = r["previousInput"];
            if (DateTime.TryParse(r["lastInsightDate"], out DateTime last) && last.Year > 1) p.lastInsightDate = last;
            return "1";
        }

        string UpdateEquipmentMode(Request r)
        {
            if (!r.Has("value")) return MissingParameters;
            r.Member.profile.equipmentMode = r.Int("value");
            return r.Member.profile.equipmentMode.ToString();
        }

        string UpdateMemberStreak(Request r)
        {
            r.Member.profile.postedStreak = r.Int("streak", r.Member.profile.postedStreak);
            return "1";
        }

        string UpdateLastExerciseDay(Request r)
        {
            if (!r.Has("lastExerciseDay")) return MissingParameters;
            r.Member.profile.lastExerciseDay = r["lastExerciseDay"];
            return "1";
        }

        /// <summary>
        /// Records this login. The first login of a new day also starts the day's exercise count
        /// again: the app read the previous day's count (to judge the streak) before calling this.
        /// </summary>
        string FinishLogin(Request r)
        {
            Account a = r.Member;
            a.lastLogin = r.Now;
            if (a.profile.todaysExerciseCountDate.Date < r.Now.Date)
            {
                a.profile.todaysExerciseCount = 0;
                a.profile.todaysExerciseCountDate = r.Now.Date;
            }
            return "1";
        }

        /// <summary>Moves the next course to current, starting today.</summary>
        string StartNextCourse(Request r)
        {
            Account a = r.Member;
            if (a.nextCourse == null) return "NO_NEXT_COURSE";
            a.nextCourse.startDate = r.Now.Date;
            a.currentCourse = a.nextCourse;
            a.nextCourse = null;
            if (a.currentCourse.maintenance && a.maintenanceStartDate == null) a.maintenanceStartDate = Sql(r.Now.Date);
            return "1";
        }

        string UpdateUserOrderStartState(Request r)
        {
            if (!r.Has("orderStartState")) return MissingParameters;
            r.Member.orderStartState = r.Int("orderStartState");
            return r.Member.orderStartState.ToString();
        }

        /// <summary>Keeps the version the member agreed to: the one the app showed.</summary>
        string Agree(Request r, bool eula)
        {
            if (eula) r.Member.eulaVersion = r["version"];
            else r.Member.disclaimerVersion = r["version"];
            return "1";
        }

        static bool Agreed(string agreedVersion, string currentVersion) => !string.IsNullOrEmpty(agreedVersion) && agreedVersion == currentVersion;

        /// <summary>
        /// The kept links, each "{postfix}" link once per app-type postfix (1 to 5), and the video
        /// link of each result category. The app replaces the bracketed keywords itself.
        /// </summary>
        string GetAppLinks(Request r)
        {
            var links = new List<object>();
            foreach (var link in Data.appLinks)
            {
                if (!link.Key.Contains("{postfix}"))
                    links.Add(new { linkID = link.Key, link = link.Value });
                else
                    for (int postfix = 1; postfix <= 5; postfix++)
                        links.Add(new { linkID = link.Key.Replace("{postfix}", postfix.ToString()), link = link.Value.Replace("{postfix}", postfix.ToString()) });
            }
            foreach (ResultCategory category in Data.resultCategories)
                for (int postfix = 1; postfix <= 5; postfix++)
                    links.Add(new { linkID = "insight_results_category" + category.number.ToString("00") + "_video" + postfix, link = "[PORTAL_URL]videos/" + category.tag });
            return Json(new
            {
                appLinks = links,
                userGUIDReplaceKeyword = "[USER_GUID]",
                insightNumberVanityReplaceKeyword = "[INSIGHT_NUMBER]",
                insightNumberVanityPlusOneReplaceKeyword = "[INSIGHT_NUMBER_PLUS_ONE]",
                serverURLReplaceKeyword = "[SERVER_URL]",
                portalURLReplaceKeyword = "[PORTAL_URL]",
                oblavanLoginAccessTokenKeyword = "[ACCESS_TOKEN]",
                oblavanLoginAuthTokenKeyword = "[AUTH_TOKEN]",
            });
        }

        /// <summary>
        /// The localisation file for the app type, in the "id&lt;TAB&gt;text" format of the app's own
        /// files. The app sends its app type minus one; the file is the one
        /// SolriVioUtility.GetLocalizationFilePath names for that app type.
        /// </summary>
        string LoadLocalisationText(Request r)
        {
            int appType = r.Int("appType", -1) + 1;
            string name = appType switch
            {
                2 or 8 => "adult v3.89-2.52",
                3 => "sport v3.89-2.48",
                4 => "teen v3.89-1.43",
                5 => "junior v3.89-1.57",
                _ => "women v3.89-2.51",
            };
            string file = Path.Combine(m_Resources, "Text", name + ".txt");
            if (!File.Exists(file)) throw new Refusal(404, "NO_TEXT_FILE");
            return File.ReadAllText(file).TrimStart('\uFEFF');
        }
    }
}
