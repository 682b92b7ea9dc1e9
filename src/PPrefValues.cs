/*
 * Builds storage key names for insight data, appending the current user's guid so each user gets
 * separate keys. With guid "abc", the JSON key becomes "ppInsightJsonabc"; with no user, the bare
 * prefix is used.
 */
using UnityEngine;

public static class PPrefValues
{
    static string pprefInsightAssessmentNum = "ppInsightAssessmentNumber";//pprefInsightAssessmentNum
    public static string getPPInsightAssessmentNum()
    {
        if (MCP.userInfo != null)
        {
            return pprefInsightAssessmentNum + MCP.userInfo.guid;
        }
        else
        {
            return pprefInsightAssessmentNum;
        }        
    }

    static string pprefInsightJson = "ppInsightJson";//pprefInsightJson
    public static string getPPInsightJson()
    {
        if (MCP.userInfo != null)
        {
            return pprefInsightJson + MCP.userInfo.guid;
        }
        else
        {
            return pprefInsightJson;
        }
    }
}
