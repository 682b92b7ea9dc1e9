/*
 * Lets the user choose a reminder date and time, shown as a day label and a 12-hour time label.
 * Start proposes a default, native Android or iOS pickers open on demand, and chosen values land
 * in the static SelectedDate.date. Android callbacks arrive off the Unity main thread, so they
 * queue an action in SelectedDate.pendingChange, which Update applies. Update also pulls past
 * times today forward and mirrors the result into reminderDateTime, but only once Start has set
 * selectedDateProcessDone.
 */
using System;
using UnityEngine;
using TMPro;

public class DateAndTimePicker : MonoBehaviour
{
    public TextMeshProUGUI dayTitle;
    public TextMeshProUGUI timeTitle;
    AndroidJavaObject activity;
    /// <summary>
    /// Copy of SelectedDate.date, refreshed every frame after Start has finished.
    /// </summary>
    public DateTime reminderDateTime;
    /// <summary>
    /// Set when a dialog is requested. It is cleared when Update applies a queued Android change or
    /// when the iOS picker returns. The iOS path won't open a second picker while it is set.
    /// </summary>
    public bool pickerOpen;
    /// <summary>
    /// Today's exercise count, captured in Start; 4 or more keeps the reminder on tomorrow.
    /// </summary>
    int exCount;

    private void Start()
    {
        SelectedDate.selectedDateProcessDone = false;
        timeTitle.text = string.Format("{0:hh : mm tt}", SelectedDate.date);
        exCount = MCP.userInfo.memberProfile.todaysExerciseCount;
        // Maintenance users, and users with 4 or more exercises today, default to tomorrow at
        // 09:00.
        if (SolriVioUtility.IsUserOnMaintenance())
        {
            dayTitle.text = MCP.Text("reminder_tomorrow_tablet");
            SelectedDate.date = DateTime.Today.AddDays(1).AddHours(9);
        }
        else if (exCount >= 4)
        {
            dayTitle.text = MCP.Text("reminder_tomorrow_tablet");
            SelectedDate.date = DateTime.Today.AddDays(1).AddHours(9);
        }
        else
        {
            // Otherwise four hours from now is proposed, unless that crosses midnight. At 21:30,
            // now+4h is 01:30 the next day, so the date becomes tomorrow at 09:00; at 10:15 it
            // stays today at 14:15.
            SelectedDate.date = DateTime.Now.AddHours(4);
            if (SelectedDate.date.Date != DateTime.Today.Date)
            {
                dayTitle.text = MCP.Text("reminder_tomorrow_tablet");
                SelectedDate.date = DateTime.Today.AddDays(1).AddHours(9);
            }
            else
            {
                dayTitle.text = MCP.Text("reminder_today_tablet");
            }
        }
        SelectedDate.selectedDateProcessDone = true;
    }

    private void Update()
    {
        // Exchange takes and clears the queued change atomically, so a change posted from the
        // Android UI thread runs exactly once here, on the main thread.
        Action change = System.Threading.Interlocked.Exchange(ref SelectedDate.pendingChange, null);
        if (change != null)
        {
            change();
            pickerOpen = false;
        }
        if (SelectedDate.selectedDateProcessDone)
        {
            // The whole date is compared, so only a date that is today is treated as today.
            if (SelectedDate.date.Date == DateTime.Today)
            {
                // For example, with 10:05 selected and the time now 10:30, the date becomes 10:31
                // plus the current seconds. A time within the current minute is kept.
                if (SelectedDate.date.Hour < DateTime.Now.Hour || (SelectedDate.date.Hour == DateTime.Now.Hour && SelectedDate.date.Minute < DateTime.Now.Minute))
                {
                    SelectedDate.date = DateTime.Now.AddMinutes(1);
                }
            }
            // Shows 14:05 as "02 : 05 PM".
            timeTitle.text = String.Format("{0:hh : mm tt}", SelectedDate.date);
            reminderDateTime = SelectedDate.date;
        }
    }

    private void PickDate()
    {
        if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
        {
            // Android's dialog counts months 0 to 11, hence Month - 1; DateCallback adds the 1
            // back. Relies on activity, which SelectDate stores before scheduling this on the UI
            // thread.
            AndroidJavaObject datePickerDialog = new AndroidJavaObject("android.app.DatePickerDialog", activity, new DateCallback(), SelectedDate.date.Year, SelectedDate.date.Month - 1, SelectedDate.date.Day);
            datePickerDialog.Call("show");
        }
    }

    private void PickTime12H()
    {
        if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
        {
            // The final false requests 12-hour display; PickTime24H passes true.
            AndroidJavaObject timePickerDialog = new AndroidJavaObject("android.app.TimePickerDialog", activity, new TimeCallback(), SelectedDate.date.Hour, SelectedDate.date.Minute, false);
            timePickerDialog.Call("show");
        }
    }

    private void PickTime24H()
    {
        if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
        {
            AndroidJavaObject timePickerDialog = new AndroidJavaObject("android.app.TimePickerDialog", activity, new TimeCallback(), SelectedDate.date.Hour, SelectedDate.date.Minute, true);
            timePickerDialog.Call("show");
        }
    }

    public void SelectDate()
    {
        pickerOpen = true;
        if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
        {
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            // The dialog is built on the Android UI thread through runOnUiThread, after activity
            // has been stored for PickDate to use.
            activity.Call("runOnUiThread", new AndroidJavaRunnable(PickDate));
        }
    }

    public void SelectTime12H()
    {
        if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
        {
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(PickTime12H));
            pickerOpen = true;
        }
        else if (BuildID.IsIOSBuild() && !BuildID.IsUnityEditor() && !pickerOpen)
        {
            // The start value combines today's year and month with the selected day, hour and
            // minute, then moves one hour earlier: a selected 15:20 opens the picker at 14:20.
            DateTime dayDate = new DateTime(DateTime.Today.Date.Year, DateTime.Today.Date.Month, SelectedDate.date.Day, SelectedDate.date.Hour, SelectedDate.date.Minute, 0).AddHours(-1);
            pingak9.NativeDialog.OpenTimePicker(dayDate.Year, dayDate.Month, dayDate.Day, dayDate.Hour, dayDate.Minute, dayDate.Second, null, (DateTime _date) =>
            {
                OnPickerClosed(_date);
            });
            pickerOpen = true;
        }
    }

    public void SelectTime24H()
    {
        pickerOpen = true;
        if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
        {
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(PickTime24H));
        }
    }

    public void ChangeDay()
    {
        if (!SolriVioUtility.IsUserOnMaintenance())
        {
            // Moving to today is refused from 20:00 on, or after 4 or more exercises; in that case
            // only the label is set to tomorrow.
            if (exCount >= 4 || DateTime.Now.Hour >= 20)
            {
                dayTitle.text = MCP.Text("reminder_tomorrow_tablet");
            }
            else
            {
                // Keeps the chosen hour and minute but moves the date to today. If that time has
                // already passed, Update pulls it forward to one minute from now.
                SelectedDate.date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, SelectedDate.date.Hour, SelectedDate.date.Minute, 0);
                dayTitle.text = MCP.Text("reminder_today_tablet");

            }
        }
    }

    void OnPickerClosed(DateTime time)
    {
        pickerOpen = false;
        // Keeps the selected year, month and day but takes the hour and
        // minute from the picker.
        SelectedDate.date = new DateTime(SelectedDate.date.Year, SelectedDate.date.Month, SelectedDate.date.Day, time.Hour, time.Minute, 0);
        // Removes the picker object, found by its exact name, once the iOS picker returns.
        Destroy(GameObject.Find("MobileDateTimePicker"));
    }

}

/// <summary>
/// Static state shared by the picker component and the Android callbacks, so values carry over
/// between picker instances.
/// </summary>
public class SelectedDate
{
    public static DateTime date = DateTime.Now;
    public static bool selectedDateProcessDone = false;
    /// <summary>
    /// Holds at most one pending change; a later callback replaces one that has not yet been
    /// applied.
    /// </summary>
    public static Action pendingChange;
}

/// <summary>
/// Implements the Java time-set listener so Android can call onTimeSet; the method name and
/// parameters must match that interface.
/// </summary>
public class TimeCallback : AndroidJavaProxy
{
    public TimeCallback() : base("android.app.TimePickerDialog$OnTimeSetListener") { }

    public void onTimeSet(AndroidJavaObject view, int hour, int minute)
    {
        // The change is handed to the picker's Update so that it is applied on the main thread.
        System.Threading.Interlocked.Exchange<Action>(ref SelectedDate.pendingChange, () =>
        {
            SelectedDate.date = new DateTime(SelectedDate.date.Year, SelectedDate.date.Month, SelectedDate.date.Day, hour, minute, 0);
        });
    }
}

public class DateCallback : AndroidJavaProxy
{
    public DateCallback() : base("android.app.DatePickerDialog$OnDateSetListener") { }

    public void onDateSet(AndroidJavaObject view, int year, int monthOfYear, int dayOfMonth)
    {
        System.Threading.Interlocked.Exchange<Action>(ref SelectedDate.pendingChange, () =>
        {
            // monthOfYear arrives 0-based, so March arrives as 2 and becomes month 3. The current
            // hour and minute are kept.
            SelectedDate.date = new DateTime(year, monthOfYear + 1, dayOfMonth, SelectedDate.date.Hour, SelectedDate.date.Minute, 0);
        });
    }
}
