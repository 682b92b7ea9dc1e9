/// <summary>
/// Named in MCP.cs with using static; it holds nothing that code calls.
/// </summary>
public static class ExerciseRatingHurt
{
}
