/// <summary>
/// Named in OblavanSessions.ExperienceAndTransitions.cs with using static; it holds nothing that code calls.
/// </summary>
public static class OptionsManagement
{
}
