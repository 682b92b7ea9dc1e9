/// <summary>
/// Named in MCP.ResultsGoalsAndLinksRequests.cs with using static; it holds nothing that code calls.
/// </summary>
public static class SolriVioGlobals
{
}
