/*
 * Sets an Image to a raw Color chosen per build edition. The first ColorMapperRGB whose build ID
 * matches the current build wins; with no match the Image keeps its colour.
 */
using UnityEngine;
using UnityEngine.UI;



[System.Serializable]
public struct ColorMapperRGB
{
    public EBuildID _BuildID;
    public Color _Color;

    public ColorMapperRGB(EBuildID eBuildID, Color cColor)
    {
        _BuildID = eBuildID;
        _Color = cColor;
    }
}


//------------------------------

public class BuildColorSwapperManual : MonoBehaviour
{
    public Image m_ImageToSwap;
    public ColorMapperRGB[] m_asMapper;

    // Use this for initialization
    void Start()
    {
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
                    // The stored colour is applied as it is, alpha included.
                    Color cColor = m_asMapper[iii]._Color;
                    m_ImageToSwap.color = cColor;
                }
                break;
            }
        }
    }
}
