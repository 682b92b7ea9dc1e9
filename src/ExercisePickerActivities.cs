/// <summary>
/// The exercise level requirements that MCP.GetActivityLevels reads from the server.
/// </summary>
public class ExercisePickerActivities
{
}
