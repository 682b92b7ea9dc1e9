/*
 * Reports the layout for results screens; Target is the only option and is always returned.
 */
using UnityEngine;

public enum ResultLayout
{
    Target
}

public class ResultsSettings
{
    public static ResultLayout GetResultsLayoutConfig()
    {
        return ResultLayout.Target;
    }
}
