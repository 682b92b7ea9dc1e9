/*
 * Opens a share link for the user's weekly commitment, filling the user's first name and
 * commitment percentage into a configured URL template.
 */
using UnityEngine;

public class ShareCommitment : MonoBehaviour
{
    public void ShareWeeklyCommitment()
    {
        string urlBase = MCP.GetAppLinkByID("facebookShareCommitmentURL" + SolriVioUtility.GetAppTypeLinkPostfix());
        // "NOT_SET_YET" marks an unconfigured link, and in that case nothing is opened.
        if (urlBase != "NOT_SET_YET")
        {
            string shareUrl = GetShareCommitmentLinkForUser(urlBase);
            Application.OpenURL(shareUrl);
        }
    }

    string GetShareCommitmentLinkForUser(System.String urlBase)
    {
        string retVal = urlBase.Replace("OBLAVAN_NAME", MCP.userInfo.firstName);
        // "%25" is a URL-encoded percent sign, so a commitment of 80 becomes "80%25".
        retVal = retVal.Replace("OBLAVAN_PERCENT", MCP.commitmentDone.ToString() + "%25");
        return retVal;
    }
}
