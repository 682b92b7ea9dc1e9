/*
 * Restyles a legacy Text or TextMeshPro label for the current build. Start applies the first
 * matching entry's bank colour, snaps the font size to one of four preset sizes, and can make the
 * TextMeshPro label bold. OnDestroy puts back the size read at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildTextColorSwapper : MonoBehaviour
{
    /// <summary>
    /// Preset sizes are H1 24, H2 16, P1 14 and P2 11; DONT_CHANGE keeps the current size.
    /// </summary>
    public enum FontSize { H1, H2, P1, P2, DONT_CHANGE};

    public Text m_TextToSwap;
    public TextMeshProUGUI m_TextMPToSwap;

    public ColorTypeMapper[] m_asMapper;

    public bool m_AutoSizeFont = true;
    public FontSize m_FontSize = FontSize.P1;

    private float m_CurrentFontSize;

    // Use this for initialization
    void Start()
    {
        // The lookup runs only when neither field is assigned, so assigning one in the Inspector
        // stops the other being found.
        if ((null == m_TextToSwap) && (null == m_TextMPToSwap))
        {
            m_TextToSwap = GetComponent<Text>();
            m_TextMPToSwap = GetComponent<TextMeshProUGUI>();
        }

        //------------------------------

        for (int iii = 0; iii < m_asMapper.Length; iii++)
        {
            if (BuildID.Is(m_asMapper[iii]._BuildID))
            {
                if (m_TextToSwap != null)
                {
                    m_TextToSwap.color = SolriVioUtility.SetColorFromColorType(m_asMapper[iii]._ColorType, 1f);
                }
                if (m_TextMPToSwap != null)
                {
                    m_TextMPToSwap.color = SolriVioUtility.SetColorFromColorType(m_asMapper[iii]._ColorType, 1f);
                }
                break;
            }
        }

        // The TextMeshPro size wins when both components exist; this value is also what OnDestroy
        // restores.
        if(m_TextMPToSwap != null)
            m_CurrentFontSize = m_TextMPToSwap.fontSize;
        else
        if(m_TextToSwap != null)
            m_CurrentFontSize = m_TextToSwap.fontSize;

        if (m_AutoSizeFont)
        {
            // Auto-sizing buckets the current size: for example, 18 falls in the range above 15 up
            // to 20 and becomes H2, which sets 16, while 12.5 or less gives P2.
            if (m_CurrentFontSize <= 12.5)
            {
                m_FontSize = FontSize.P2;
            }
            else if((m_CurrentFontSize > 12.5) && (m_CurrentFontSize <= 15))
            {
                m_FontSize = FontSize.P1;
            }
            else if ((m_CurrentFontSize > 15) && (m_CurrentFontSize <= 20))
            {
                m_FontSize = FontSize.H2;
            }
            else if (m_CurrentFontSize > 20)
            {
                m_FontSize = FontSize.H1;
            }
        }

        float newFontSize = -1;
        switch (m_FontSize)
        {
            case FontSize.H1:
                newFontSize = 24f;
                break;
            case FontSize.H2:
                newFontSize = 16f;
                break;
            case FontSize.P1:
                newFontSize = 14f;
                break;
            case FontSize.P2:
                newFontSize = 11f;
                break;
            case FontSize.DONT_CHANGE:
                newFontSize = m_CurrentFontSize;
                break;
            default:
                break;
        }

        if (m_TextMPToSwap != null)
        {
            m_TextMPToSwap.fontSize = newFontSize;
        }
        if (m_TextToSwap != null)
        {
            // Legacy Text sizes are whole numbers, so the float is truncated.
            m_TextToSwap.fontSize = (int)newFontSize;
        }

        // Any entry with bold set, whichever build it names, makes the TextMeshPro label bold;
        // legacy Text is never made bold here.
        for (int iii = 0; iii < m_asMapper.Length; iii++)
        {
            if (m_asMapper[iii].bold == true)
            {
                if(m_TextMPToSwap != null)
                {
                    m_TextMPToSwap.fontStyle = FontStyles.Bold;
                }
            }
        }
    }

    void OnDestroy()
    {
        if (m_TextMPToSwap != null)
        {
            // Returns the size read in Start, undoing the preset size when this component is
            // destroyed.
            m_TextMPToSwap.fontSize = m_CurrentFontSize;
        }
        if (m_TextToSwap != null)
        {
            m_TextToSwap.fontSize = (int)m_CurrentFontSize;
        }
    }
}
