// Stand-in for the iOS native date and time picker plug-in (pingak9). The desktop build never
// opens it; a call answers at once with the time it was given, as a user who closes the picker
// without changing it.
using System;

namespace pingak9
{
    public static class NativeDialog
    {
        public static void OpenTimePicker(int year, int month, int day, int hour, int minute, int second, Action<DateTime> onChange, Action<DateTime> onClose)
        {
            onClose?.Invoke(new DateTime(year, month, day, hour, minute, second));
        }
    }
}
