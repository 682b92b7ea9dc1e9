/*
 * Supplies colours per app type. An inspector-filled list maps each app type identifier to its
 * colour entries, and a lookup resolves a ColourType against the entries for the given identifier.
 * GetColourBank finds the shared bank object by name. On first use it creates the object from a
 * prefab in Resources, and it keeps the object across scene loads so later lookups reuse it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColourBank : MonoBehaviour
{
    [System.Serializable]
    public class ColourBankDataEntry
    {
        public ColourType colourType;
        public Color colour = Color.black;
    }

    /// <summary>
    /// Serializable so the per-app lists in appColours can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class AppColourBankData
    {
        public string appTypeIdentifier;
        public List<ColourBankDataEntry> colourBankData;
    }

    public enum ColourType
    {
        Primary,
        PrimaryLight,
        PrimaryDark,
        Secondary,
        SecondaryDark,
        Grey,
        GreyLight,
        GreyDark,
        White,
        ExtraColor,
        Black,
        Error,
        PrimaryMid,
        SecondaryLight,
        PrimaryExtraDark,
        SecondaryExtraDark,
        ExtraColor2,
        BrandRed,
        BrandGreen
    }

    public List<AppColourBankData> appColours;

    public static ColourBank GetColourBank()
    {
        // The bank is located by its exact name, which is why the new instance is renamed.
        // Instantiate would otherwise add a "(Clone)" suffix, and the second Find would miss it.
        if (GameObject.Find("ColourBank") == null)
        {
            Transform colourBankTransform = Instantiate(Resources.Load<Transform>("Prefabs/ColourBank"));
            colourBankTransform.name = "ColourBank";
        }
        ColourBank colourBank = GameObject.Find("ColourBank").GetComponent<ColourBank>();
        // Applied on each call, so the bank survives scene changes whether it was created here or
        // already placed in the scene.
        DontDestroyOnLoad(colourBank.gameObject);
        return colourBank;
    }

    public Color GetColourFromAppTypePalette(string appTypeIdentifier, ColourType colourType)
    {
        // The starting value doubles as the fallback. If the app type has no bank, or its bank has
        // no entry for the requested type, the same colour used for Error is returned.
        Color returnValue = SolriVioUtility.ConvertColor(251f, 74f, 255f);

        switch (colourType)
        {
            // always present in scenes these offer default backup
            case ColourType.White:
                returnValue = Color.white;
                break;
            case ColourType.Black:
                returnValue = Color.black;
                break;
            case ColourType.Error:
                returnValue = SolriVioUtility.ConvertColor(251f, 74f, 255f);
                break;
            default: // other colours are specified for app type in colour bank object
                AppColourBankData activeAppTypeBank = null;
                // String == is ordinal and case-sensitive, and the first matching bank wins.
                // Within that bank the first entry of the requested type wins, so later duplicates
                // are ignored.
                foreach (AppColourBankData appTypeBank in appColours)
                {
                    if (appTypeBank.appTypeIdentifier == appTypeIdentifier)
                    {
                        activeAppTypeBank = appTypeBank;
                        break;
                    }
                }
                if (activeAppTypeBank != null)
                {
                    foreach (ColourBankDataEntry bankEntry in activeAppTypeBank.colourBankData)
                    {
                        if (bankEntry.colourType == colourType)
                        {
                            returnValue = bankEntry.colour;
                            break;
                        }
                    }
                }
                break;
        }
        return returnValue;
    }

}
