// The stand-in for the app's backend server: a plain stand-in: it keeps what the app posts and
// answers from it. This file keeps the data: it reads the JSON data file at start (if present),
// fills in defaults, and writes the whole file after every change. Requests and test calls take
// the same lock, so the file is always written whole.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StandIn
{
    public sealed class ServerStore
    {
        static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        readonly string m_File;

        /// <summary>Everything kept. Lock Sync while reading or changing it.</summary>
        public ServerData Data { get; private set; }
        public object Sync { get; } = new object();

        public ServerStore(string dataFile)
        {
            m_File = Path.GetFullPath(dataFile);
            Data = File.Exists(m_File) ? JsonSerializer.Deserialize<ServerData>(File.ReadAllText(m_File), FileOptions) : new ServerData();
            foreach (Account account in Data.accounts) { Complete(account); NotFromFile(account); }
            Save();
        }

        public string DataFile => m_File;

        /// <summary>Adds an unpaid account (appType in the app's numbering); returns false if the username is taken.</summary>
        public bool AddAccount(string username, string password, string appType = "3")
        {
            lock (Sync)
            {
                if (Find(username) != null) return false;
                var account = new Account { username = username, password = password, appType = string.IsNullOrEmpty(appType) ? "3" : appType };
                Complete(account);
                Data.accounts.Add(account);
                Save();
                return true;
            }
        }

        /// <summary>Marks the account paid. Only a caller in this process can do this: no request or argument does.</summary>
        public void MarkPaid(string username) => Edit(username, account => account.hasPaid = "1");

        /// <summary>Changes an account under the lock and writes the file.</summary>
        public void Edit(string username, Action<Account> change)
        {
            lock (Sync)
            {
                Account account = Find(username) ?? throw new ArgumentException("No account " + username);
                change(account);
                Save();
            }
        }

        /// <summary>Reads from the kept data under the lock.</summary>
        public T Read<T>(Func<ServerData, T> read)
        {
            lock (Sync) return read(Data);
        }

        public Account Find(string username)
        {
            lock (Sync) return username == null ? null : Data.accounts.FirstOrDefault(a => string.Equals(a.username, username, StringComparison.OrdinalIgnoreCase));
        }

        public Account FindByGuid(string guid)
        {
            lock (Sync) return guid == null ? null : Data.accounts.FirstOrDefault(a => a.guid == guid);
        }

        public void Save()
        {
            lock (Sync)
            {
                string folder = Path.GetDirectoryName(m_File);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                string temp = m_File + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(Data, FileOptions));
                File.Move(temp, m_File, true);
            }
        }

        /// <summary>
        /// What the file never sets, as for a new account: paid, the exercise tester's way past payment,
        /// the EULA and disclaimer agreed, and whatever would put off the end of the course (a longer
        /// or other kind of course, a start after today, a next course, maintenance, another member
        /// type). Only a caller in this process (a test's MarkPaid or Edit) sets them.
        /// </summary>
        static void NotFromFile(Account account)
        {
            var fresh = new Account();
            account.hasPaid = fresh.hasPaid;
            account.exerciseTester = fresh.exerciseTester;
            account.eulaVersion = account.disclaimerVersion = null;
            account.memberType = fresh.memberType;
            account.nextCourse = null;
            account.nextProductGuid = account.maintenanceStartDate = null;
            Course course = account.currentCourse;
            DateTime start = course.startDate < DateTime.Today ? course.startDate : DateTime.Today;
            account.currentCourse = new Course { id = course.id, orderGuid = course.orderGuid, dateOrdered = course.dateOrdered, startDate = start };
            if (account.firstCourseStart > start) account.firstCourseStart = start;
        }

        /// <summary>
        /// Fills what a new or hand-written account lacks: a new account starts a normal 180-day
        /// course today, not on hold, with the default reminders, avatar and a first strikes row.
        /// </summary>
        void Complete(Account account)
        {
            DateTime now = DateTime.Now;
            if (string.IsNullOrEmpty(account.guid)) account.guid = Guid.NewGuid().ToString();
            if (account.dateAdded == default) account.dateAdded = now;
            if (account.lastLogin == default) account.lastLogin = account.dateAdded;
            if (account.currentCourse == null)
                account.currentCourse = new Course { startDate = account.dateAdded.Date, dateOrdered = account.dateAdded };
            Course course = account.currentCourse;
            if (string.IsNullOrEmpty(course.id)) course.id = Guid.NewGuid().ToString();
            if (string.IsNullOrEmpty(course.orderGuid)) course.orderGuid = Guid.NewGuid().ToString();
            if (course.dateOrdered == default) course.dateOrdered = course.startDate;
            if (account.nextCourse != null)
            {
                if (string.IsNullOrEmpty(account.nextCourse.id)) account.nextCourse.id = Guid.NewGuid().ToString();
                if (string.IsNullOrEmpty(account.nextCourse.orderGuid)) account.nextCourse.orderGuid = Guid.NewGuid().ToString();
            }
            if (account.firstCourseStart == default || account.firstCourseStart > course.startDate) account.firstCourseStart = course.startDate;
            if (account.profile == null) account.profile = new Profile();
            if (account.activity == null) account.activity = new ActivityPick();
            if (account.reminders == null)
                account.reminders = new System.Collections.Generic.List<ReminderData>
                {
                    new ReminderData { id = "sessions1", is_active = 1, reminder_time = "09:00" },
                    new ReminderData { id = "sessions2", is_active = 1, reminder_time = "18:00" },
                };
            if (account.personalisation == null)
            {
                account.personalisation = JsonSerializer.Deserialize<Personalisation>(JsonSerializer.Serialize(Data.defaultPersonalisation, FileOptions), FileOptions);
                account.personalisation.dataGUID = Guid.NewGuid().ToString();
                account.personalisation.dateTimeAddedServerTime = now;
                account.personalisation.dateTimeAddedDeviceTime = MemberRules.Sql(now);
            }
            if (account.strikes.Count == 0)
                account.strikes.Add(new StrikeRow { strike_guid = Guid.NewGuid().ToString(), started = now });
            foreach (DashboardNotification n in account.dashboardNotifications)
            {
                if (string.IsNullOrEmpty(n.notification_guid)) n.notification_guid = Guid.NewGuid().ToString();
                if (n.datetimeadded_servertime == default) n.datetimeadded_servertime = now;
            }
        }
    }
}
