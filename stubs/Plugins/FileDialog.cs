// Stand-in for the desktop's file dialog that the activity-matrix editor opens to load and save a
// matrix file. There is no window: the dialog asks its question on the console and the answer is
// a path. The host sets Ask to take the next typed line; a test sets it to answer a path itself.
using System;

public static class FileDialog
{
    /// <summary>Asks the question and returns the path given; an empty answer is a cancelled dialog.</summary>
    public static Func<string, string> Ask = question =>
    {
        Console.WriteLine(question);
        return Console.ReadLine() ?? "";
    };

    public static string OpenFilePanel(string title, string directory, string extension) =>
        Ask(title + " (a ." + extension + " file path, or nothing to cancel):").Trim();

    public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
        Ask(title + " (a path for " + defaultName + "." + extension + ", or nothing to cancel):").Trim();
}
