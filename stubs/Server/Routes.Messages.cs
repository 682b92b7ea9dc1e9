// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file keeps the member's messages both ways: mails the app asks to send
// (kept, not sent), notifications, reminders and push settings, the news feed, dashboard
// notifications and the avatar personalisation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StandIn
{
    sealed partial class Routes
    {
        void MapMessages()
        {
            Map("Messages/SendInvitationEmail.php", SendInvitationEmail, writes: true);
            Map("Messages/SendLogEmail.php", r => Keep(r, "log", r["logJson"], r["nonUserLogJson"]), writes: true);
            Map("Messages/SendFacebookEmail.php", r => Keep(r, "facebook", null, null), writes: true);
            Map("Notifications/GetNotifications.php", r => Json(r.Member.notifications.Select(n => new
            {
                id = n.id,
                date = Sql(n.date),
                type = n.type,
                username = r.Member.username,
                appName = n.appName,
                platform = n.platform,
                deviceName = n.deviceName,
                subject = n.subject,
                message = n.message,
                hasTripped = n.hasTripped,
            })));
            Map("Notifications/TripNotification.php", TripNotification, writes: true);
            Map("Notifications/GetRemindersData.php", r => Json(r.Member.reminders));
            Map("Notifications/UpdateRemindersData.php", UpdateRemindersData, writes: true);
            Map("Notifications/OneSignal/CancelReminderNotifications.php", r => ReminderEvent(r, "cancel", r["sessionMode"]), writes: true);
            Map("Notifications/OneSignal/RescheduleReminder.php", r => ReminderEvent(r, "reschedule", r["sessionsMode"]), writes: true);
            Map("Notifications/OneSignal/OneSignalAppIDs.txt", r => Json(Data.pushAppIds), member: false);
            Map("Notifications/OneSignal/CheckNotificationEntries.php", CheckNotificationEntries, writes: true);
            Map("Notifications/OneSignal/ShouldReceiveNotifications.php", ShouldReceiveNotifications, writes: true);
            Map("Notifications/OneSignal/UpdateReceiveNotifications.php", UpdateReceiveNotifications, writes: true);
            Map("NewsFeed/GetNewsFeedData.php", r => Json(new
            {
                feedInfoList = Data.newsFeed.OrderByDescending(n => n.dateAdded).Select(n => new
                {
                    messageGUID = n.messageGUID,
                    messageType = n.messageType,
                    dateAdded = Sql(n.dateAdded),
                    messageHeading = n.messageHeading,
                    message = n.message,
                    viewed = r.Member.newsFeedViewed.Contains(n.messageGUID) ? 1 : 0,
                }).ToList(),
            }));
            Map("NewsFeed/UpdateFeedItemViewed.php", UpdateFeedItemViewed, writes: true);
            Map("NewsFeed/GetAppDashboardNotificationData.php", GetAppDashboardNotificationData);
            Map("NewsFeed/UpdateAppDashboardNotification.php", UpdateAppDashboardNotification, writes: true);
            Map("Personalise/GetAppPersonalisationData.php", GetAppPersonalisationData);
            Map("Personalise/UpdateAppPersonalisationData.php", UpdateAppPersonalisationData, writes: true);
        }

        /// <summary>The app's own appType field comes first in the form; the product's app type sent after it is the one kept.</summary>
        string SendInvitationEmail(Request r)
        {
            if (!r.Has("recipientEmail")) return MissingParameters;
            r.Member.invites.Add(new Invite { recipientName = r["recipientName"], recipientEmail = r["recipientEmail"], appType = r["appType"], sent = r.Now });
            return r.Member.invites.Count.ToString();
        }

        string Keep(Request r, string kind, string body, string extra)
        {
            r.Member.sentMessages.Add(new SentMessage { kind = kind, appName = r["appName"], body = body, extra = extra, sent = r.Now });
            return "1";
        }

        string TripNotification(Request r)
        {
            Notification notification = r.Member.notifications.FirstOrDefault(n => n.id == r.Int("id", -1));
            if (notification == null) return "0";
            notification.hasTripped = "1";
            return "1";
        }

        string UpdateRemindersData(Request r)
        {
            List<ReminderData> reminders;
            try { reminders = JsonSerializer.Deserialize<List<ReminderData>>(r["newRemindersDataJSON"] ?? "", AnswerOptions); }
            catch (JsonException) { return MissingParameters; }
            if (reminders == null) return MissingParameters;
            r.Member.reminders = reminders;
            return "1";
        }

        string ReminderEvent(Request r, string action, string sessionsMode)
        {
            if (string.IsNullOrEmpty(sessionsMode)) return MissingParameters;
            r.Member.reminderEvents.Add(new ReminderEvent { action = action, sessionsMode = sessionsMode, time = r.Now });
            return "1";
        }

        /// <summary>The member's device with this OneSignal player ID, added (receiving) when first seen; null answers the app's error text.</summary>
        PushDevice Device(Request r, out string error, string noPlayerError)
        {
            error = null;
            if (string.IsNullOrEmpty(r["onesignalPlayerID"])) { error = noPlayerError; return null; }
            if (string.IsNullOrEmpty(r["deviceOSTag"])) { error = "ERROR_NO_DEVICE_OS_TAG"; return null; }
            PushDevice device = r.Member.pushDevices.FirstOrDefault(d => d.playerId == r["onesignalPlayerID"]);
            if (device == null)
            {
                device = new PushDevice { playerId = r["onesignalPlayerID"] };
                r.Member.pushDevices.Add(device);
            }
            device.deviceOSTag = r["deviceOSTag"];
            return device;
        }

        string CheckNotificationEntries(Request r)
        {
            int before = r.Member.pushDevices.Count;
            Device(r, out string error, "ERROR_NO_PLAYER_ID");
            return error ?? (r.Member.pushDevices.Count > before ? "SUCCESS_ENTRY_ADDED" : "SUCCESS_ENTRY_EXISTS");
        }

        string ShouldReceiveNotifications(Request r)
        {
            PushDevice device = Device(r, out string error, "ERROR_NO_PLAYER_ID");
            return error ?? (device.shouldReceive ? "SUCCESS_SHOULD_RECEIVE" : "SUCCESS_SHOULD_NOT_RECEIVE");
        }

        string UpdateReceiveNotifications(Request r)
        {
            PushDevice device = Device(r, out string error, "ERROR_NO_PLAYER_ID_1");
            if (error != null) return error;
            device.shouldReceive = r["shouldReceiveNotifications"] == "1";
            return device.shouldReceive ? "SUCCESS_SHOULD_RECEIVE" : "SUCCESS_SHOULD_NOT_RECEIVE";
        }

        string UpdateFeedItemViewed(Request r)
        {
            string id = r["messageGUID"];
            if (string.IsNullOrEmpty(id)) return MissingParameters;
            if (!r.Member.newsFeedViewed.Contains(id)) r.Member.newsFeedViewed.Add(id);
            return "1";
        }

        /// <summary>The member's pending dashboard notifications: enabled, not redundant, not yet actioned.</summary>
        string GetAppDashboardNotificationData(Request r) => Json(r.Member.dashboardNotifications
            .Where(n => n.enabled == 1 && n.redundant == 0 && n.actioned == 0)
            .Select(n => new
            {
                id = n.id,
                notification_guid = n.notification_guid,
                user_guid = r.Member.guid,
                type = n.type,
                content_id = n.content_id,
                datetimeadded_servertime = Sql(n.datetimeadded_servertime),
                datetimeactioned_servertime = Sql(n.datetimeactioned_servertime),
                actioned = n.actioned,
                redundant = n.redundant,
                enabled = n.enabled,
                title = n.title,
                body_text = n.body_text,
                action_button_text = n.action_button_text,
                dismiss_button_text = n.dismiss_button_text,
            }));

        string UpdateAppDashboardNotification(Request r)
        {
            DashboardNotification notification = r.Member.dashboardNotifications.FirstOrDefault(n => n.notification_guid == r["notification_guid"]);
            if (notification == null) return "0";
            notification.actioned = 1;
            notification.datetimeactioned_servertime = r.Now;
            return "1";
        }

        string GetAppPersonalisationData(Request r)
        {
            Personalisation p = r.Member.personalisation;
            return Json(new
            {
                dataGUID = p.dataGUID,
                environmentType = p.environmentType,
                avatarPersonalisation = p.avatarPersonalisation,
                dateTimeAddedDeviceTime = p.dateTimeAddedDeviceTime,
                dateTimeAddedServerTime = Sql(p.dateTimeAddedServerTime),
            });
        }

        /// <summary>The avatar arrives as the app's JSON list of AvatarPersonalisationSettingsData; a new record replaces the old.</summary>
        string UpdateAppPersonalisationData(Request r)
        {
            List<AvatarSetting> avatar;
            try { avatar = JsonSerializer.Deserialize<List<AvatarSetting>>(r["avatarPersonalisationJSON"] ?? "", AnswerOptions); }
            catch (JsonException) { return MissingParameters; }
            if (avatar == null || string.IsNullOrEmpty(r["environmentType"])) return MissingParameters;
            r.Member.personalisation = new Personalisation
            {
                dataGUID = Guid.NewGuid().ToString(),
                environmentType = r["environmentType"],
                avatarPersonalisation = avatar,
                dateTimeAddedDeviceTime = r["deviceDate"],
                dateTimeAddedServerTime = r.Now,
            };
            return r.Member.personalisation.dataGUID;
        }
    }
}
