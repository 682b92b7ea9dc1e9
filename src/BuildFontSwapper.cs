/*
 * Swaps the font, the style and optionally the size of a legacy Text and/or a TextMeshPro label to
 * suit the current build edition. Start picks the first FontTypeMapper matching BuildID.Get and
 * applies it to whichever of the two components exists, so one entry can serve both. If the font
 * for a present component is missing, nothing is applied to it; instead the object's full
 * hierarchy path is logged as an error.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



[System.Serializable]
public class FontTypeMapper
{
    public EBuildID _BuildID;
    public Font _Font = null;
    public TMP_FontAsset _FontAsset = null;
    public FontStyles _FontStyle = FontStyles.Normal;
    /// <summary>
    /// _FontSize is applied only when this is true; otherwise the component keeps its size.
    /// </summary>
    public bool changeFontSize = false;
    public int _FontSize;

    public FontTypeMapper(EBuildID eBuildID, Font font,TMP_FontAsset fontAsset, float fAlpha, FontStyles fontStyle, int fontSize)
    {
        _BuildID = eBuildID;
        _Font = font;
        _FontAsset = fontAsset;
        _FontStyle = fontStyle;
        _FontSize = fontSize;
    }
}


//------------------------------

public class BuildFontSwapper : MonoBehaviour
{
    public Text m_TextToSwap;
    public TextMeshProUGUI m_TextMeshProToSwap;

    public FontTypeMapper[] m_asMapper;

    // Use this for initialization
    void Start()
    {
        // Each component is looked up separately, so an object may have one, both or neither; a
        // null one is skipped below.
        if (null == m_TextToSwap)
        {
            m_TextToSwap = GetComponent<Text>();
        }
        if (null == m_TextMeshProToSwap)
        {
            m_TextMeshProToSwap = GetComponent<TextMeshProUGUI>();
        }

        //------------------------------

        for (int iii = 0; iii < m_asMapper.Length; iii++)
        {
            if (BuildID.Is(m_asMapper[iii]._BuildID))
            {
                
                if (m_TextToSwap != null)
                {
                    if(m_asMapper[iii]._Font != null)
                    {
                        Font currentFont = m_asMapper[iii]._Font;
                        FontStyles currentFontStyle = m_asMapper[iii]._FontStyle;
                        int currentFontSize = m_asMapper[iii]._FontSize;

                        m_TextToSwap.font = currentFont;
                        // Translates the TextMeshPro style to the legacy enum. Any other value,
                        // such as a Bold and Italic combination, leaves the legacy style as it
                        // was.
                        switch (currentFontStyle)
                        {
                            case FontStyles.Bold:
                                m_TextToSwap.fontStyle = FontStyle.Bold;
                                break;
                            case FontStyles.Italic:
                                m_TextToSwap.fontStyle = FontStyle.Italic;
                                break;
                            case FontStyles.Normal:
                                m_TextToSwap.fontStyle = FontStyle.Normal;
                                break;
                            default:
                                break;
                        }
                        if (m_asMapper[iii].changeFontSize)
                            m_TextToSwap.fontSize = currentFontSize;

                    }
                    else
                    {
                        // Builds a dash-joined path from the root down, such as
                        // Canvas-Panel-Label, by prepending each parent's name until the top is
                        // reached.
                        string path = transform.name;
                        Transform block = transform;
                        bool exit = false;
                        while(exit == false)
                        {
                            if(block.parent != null)
                            {
                                path = block.parent.name + "-" + path;
                                block = block.parent;
                            }
                            else
                            {
                                exit = true;
                            }
                        }
                        Debug.LogError("BuildFontSwapper: The font is not set - OBJECT: " + path);
                    }
                }
                // Checked independently of the legacy Text, so both components on one object are
                // updated from the same entry.
                if (m_TextMeshProToSwap != null)
                {
                    if (m_asMapper[iii]._FontAsset != null)
                    {
                        TMP_FontAsset currentFont = m_asMapper[iii]._FontAsset;
                        FontStyles currentFontStyle = m_asMapper[iii]._FontStyle;
                        int currentFontSize = m_asMapper[iii]._FontSize;

                        m_TextMeshProToSwap.font = currentFont;
                        // TextMeshPro takes the style value directly, combinations included.
                        m_TextMeshProToSwap.fontStyle = currentFontStyle;
                        if (m_asMapper[iii].changeFontSize)
                            m_TextMeshProToSwap.fontSize = currentFontSize;
                    }
                    else
                    {
                        // Builds the same root-to-object path as the legacy branch, so the log
                        // names the object.
                        string path = transform.name;
                        Transform block = transform;
                        bool exit = false;
                        while (exit == false)
                        {
                            if (block.parent != null)
                            {
                                path = block.parent.name + "-" + path;
                                block = block.parent;
                            }
                            else
                            {
                                exit = true;
                            }
                        }
                        Debug.LogError("BuildFontSwapper: The font asset is not set - OBJECT: " + path);
                    }
                }
                // Only the first matching entry is used.
                break;
            }
        }

    }

    void OnEnabled()
    {
        Start();
    }
}
