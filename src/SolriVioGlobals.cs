/// <summary>
/// Named in MCP.5.cs with using static; it holds nothing that code calls.
/// </summary>
public static class SolriVioGlobals
{
}
