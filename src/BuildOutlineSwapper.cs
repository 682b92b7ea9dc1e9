/*
 * Sets a TextMeshPro label's outline colour and width for the current build edition. The values
 * come from the first OutlineMapper whose build ID matches; with no match the outline is left as
 * it is.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



[System.Serializable]
public class OutlineMapper
{
    public EBuildID _BuildID;
    public ColourBank.ColourType _ColorType;
    public float _outlineThickness;

    public float _alpha = 1f;

    public OutlineMapper(EBuildID eBuildID, ColourBank.ColourType cColorType, float fAlpha, float outlineThickness)
    {
        _BuildID = eBuildID;
        _ColorType = cColorType;
        _alpha = fAlpha;
        _outlineThickness = outlineThickness;
    }
}

//------------------------------

public class BuildOutlineSwapper : MonoBehaviour
{
    public TextMeshProUGUI m_TextToSwap;
    public OutlineMapper[] m_asMapper;

    // Use this for initialization
    void Start()
    {
        // Uses the TextMeshPro component on this object when none is assigned; if there is none,
        // matching still stops at the first hit but nothing changes.
        if (null == m_TextToSwap)
        {
            m_TextToSwap = GetComponent<TextMeshProUGUI>();
        }

        //------------------------------

        for (int iii = 0; iii < m_asMapper.Length; iii++)
        {
            if (BuildID.Is(m_asMapper[iii]._BuildID))
            {
                if (m_TextToSwap != null)
                {
                    float fAlpha = m_asMapper[iii]._alpha;
                    // The bank colour is fetched opaque and its alpha then replaced; for example,
                    // _alpha 0.25 with thickness 0.2 gives a quarter-opaque outline 0.2 wide.
                    Color cColor = SolriVioUtility.SetColorFromColorType(m_asMapper[iii]._ColorType, 1f);
                    cColor.a = fAlpha;
                    float outlineWidth = m_asMapper[iii]._outlineThickness;
                    m_TextToSwap.outlineColor = cColor;
                    m_TextToSwap.outlineWidth = outlineWidth;
                }
                break;
            }
        }

    }

    void OnEnabled()
    {
        Start();
    }
}
