/*
 * Turns HTML-style anchor tags in text into TextMesh Pro link markup, and keeps a static table
 * from generated IDs to link targets so the IDs in link tags can be turned back into targets.
 * SearchAndProcessLinks pulls out each anchor, reuses the table entry that has the same href or
 * adds a new one, then rewrites the anchor in the text. Each accessor creates the table on first
 * use, and ResetManager drops it so the next call starts from an empty table.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class TMPLinksManager : MonoBehaviour {
    public class TMPLinkConvertInfo
    {
        public string link;
        public string linkText;
        public string originalLinkText;
    }
    
    /// <summary>
    /// Keyed by generated ID; lookups by link target scan the values.
    /// </summary>
    public static Dictionary<string, TMPLinkConvertInfo> guidLinksLookup;
    public static bool init = false;

    static void Setup()
    {
        guidLinksLookup = new Dictionary<string, TMPLinkConvertInfo>();
        init = true;
    }

    public static void ResetManager()
    {
        // Does nothing if the table was never created.
        if (init)
        {
            guidLinksLookup.Clear();
            guidLinksLookup = null;
            init = false;
        }
    }

    public static TMPLinkConvertInfo GetTMPLinkConvertInfo(string link)
    {
        if(!init)
        {
            Setup();
        }

        // Returns the first entry whose link matches in dictionary enumeration order, or null if
        // none does.
        foreach (KeyValuePair<string, TMPLinkConvertInfo> pair in guidLinksLookup)
        {
            if (pair.Value.link == link)
            {
                return pair.Value;
            }
        }

        return null;
    }

    public static void AddTMPLinkToLookup(string guid, TMPLinkConvertInfo linkConvertInfo)
    {
        if(!init)
        {
            Setup();
        }
        // The indexer overwrites any entry already stored under the same ID.
        guidLinksLookup[guid] = linkConvertInfo;
    }

    public static string GetLinkWithGUID(string guid)
    {
        if (!init)
        {
            Setup();
        }
        // Throws KeyNotFoundException if no entry has this ID.
        return guidLinksLookup[guid].link;
    }

    public static string GetGuidWithLink(string link)
    {
        if (!init)
        {
            Setup();
        }
        foreach (KeyValuePair<string, TMPLinkConvertInfo> pair in guidLinksLookup)
        {
            if (pair.Value.link == link)
            {
                return pair.Key;
            }
        }
        // Returns an empty string when no entry has this link.
        return "";
    }

    // Handles search and conversion of links
    public static string SearchAndProcessLinks(string text, string hexColor="#0000ff")
    {
        string result = text;
        foreach (string linkText in ExtractAllLinkTagsFromText(text))
        {
            TMPLinkConvertInfo linkConverationInfo = new TMPLinkConvertInfo();
            linkConverationInfo.originalLinkText = linkText;
            // Group 2 is the href value and group 4 is the visible text; the lazy quantifiers stop
            // at the first closing quote and the first closing tag.
            linkConverationInfo.link = Regex.Match(linkConverationInfo.originalLinkText, @"(<a\shref="")(.*?)("">)(.*?)(</a>)").Groups[2].Value;
            linkConverationInfo.linkText = Regex.Match(linkConverationInfo.originalLinkText, @"(<a\shref="")(.*?)("">)(.*?)(</a>)").Groups[4].Value;

            TMPLinkConvertInfo existingInfo = GetTMPLinkConvertInfo(linkConverationInfo.link);

            // Each distinct href gets one ID, so repeated links share the same ID.
            if(existingInfo == null)
            {
                AddTMPLinkToLookup(SolriVioUtility.GenerateUniqueID(), linkConverationInfo);
                existingInfo = linkConverationInfo;
            }

            string guid = GetGuidWithLink(existingInfo.link);
            // With the default colour, an anchor with href "page1" and text "site" becomes
            // <#0000ff><u><link="ID">site</link></u></color>; Replace changes every identical copy
            // at once.
            result = result.Replace(linkConverationInfo.originalLinkText, "<" + hexColor + "><u><link=\"" + guid + "\">" + linkConverationInfo.linkText + "</link></u></color>");
        }
        return result;
    }


    public static List<string> ExtractAllLinkTagsFromText(string text)
    {
        List<string> links = new List<string>();
        // Matches only a single whitespace character before href and double-quoted values, and
        // does not span newlines.
        MatchCollection matches = Regex.Matches(text, @"(<a\shref="")(.*?)("">)(.*?)(</a>)");
        foreach(Match match in matches)
        {
            links.Add(match.Value);
        }
        return links;
    }
}
