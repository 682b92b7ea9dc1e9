/// <summary>
/// Named in OblavanSessions.5.cs with using static; it holds nothing that code calls.
/// </summary>
public static class OptionsManagement
{
}
