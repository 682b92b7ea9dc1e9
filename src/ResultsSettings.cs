using UnityEngine;

public class ResultsSettings
{
    /// <summary>
    /// The same layout is returned on every call.
    /// </summary>
    public static ResultLayout GetResultsLayoutConfig()
    {
        return ResultLayout.Target;
    }
}
