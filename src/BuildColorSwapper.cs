/*
 * Tints an Image to suit the current build edition. Start finds the first ColorTypeMapper whose
 * build ID matches BuildID.Get and applies that entry's bank colour with its own alpha. The bold
 * flag is read by BuildTextColorSwapper, which shares this mapper type.
 */
using UnityEngine;
using UnityEngine.UI;



[System.Serializable]
public class ColorTypeMapper
{
    public EBuildID _BuildID;
    public ColourBank.ColourType _ColorType;
    public bool bold = false;

    public float _alpha = 1f;

    public ColorTypeMapper(EBuildID eBuildID, ColourBank.ColourType cColorType, float fAlpha)
    {
        _BuildID = eBuildID;
        _ColorType = cColorType;
        _alpha = fAlpha;
    }
}


[System.Serializable]
public struct ColorTypeMapperRGB
{
    public EBuildID _BuildID;
    public Color _Color;

    public ColorTypeMapperRGB(EBuildID eBuildID, Color cColor)
    {
        _BuildID = eBuildID;
        _Color = cColor;
    }
}


//------------------------------

public class BuildColorSwapper : MonoBehaviour
{
    public Image m_ImageToSwap;
    public ColorTypeMapper[] m_asMapper;

    // Use this for initialization
    void Start()
    {
        // Falls back to an Image on this object when none is assigned in the Inspector.
        if (null == m_ImageToSwap)
        {
            m_ImageToSwap = GetComponent<Image>();
        }

        //------------------------------

        for (int iii = 0; iii < m_asMapper.Length; iii++)
        {
            if (BuildID.Is(m_asMapper[iii]._BuildID))
            {
                if (m_ImageToSwap != null)
                {
                    float fAlpha = m_asMapper[iii]._alpha;
                    // The colour is fetched at full alpha and its alpha then overwritten, so
                    // _alpha 0.5 gives a half-transparent tint.
                    Color cColor = SolriVioUtility.SetColorFromColorType(m_asMapper[iii]._ColorType, 1f);
                    cColor.a = fAlpha;
                    m_ImageToSwap.color = cColor;
                }
                // Stops at the first match, so a later entry for the same build is ignored; with
                // no match the colour is left unchanged.
                break;
            }
        }

    }

    void OnEnabled()
    {
        Start();
    }
}
