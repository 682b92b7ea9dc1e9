using UnityEngine;
using UnityEngine.UI;



/// <summary>
/// Sprite to show for one edition.
/// </summary>
[System.Serializable]
public struct SpriteMapper
{
    public EBuildID _BuildID;
    public Sprite _Sprite;

    public SpriteMapper(EBuildID eBuildID, Sprite cSprite)
    {
        _BuildID = eBuildID;
        _Sprite = cSprite;
    }
}


//------------------------------

public class BuildSpriteSwapper : MonoBehaviour
{
    public Image m_ImageToSwap;
    public SpriteMapper[] m_asMapper;

    // Use this for initialization
    void Start()
    {
        if (null == m_ImageToSwap)
        {
            m_ImageToSwap = GetComponent<Image>();
        }

        // A single entry sets the sprite whatever the build. Otherwise the first entry matching the
        // build sets it; with no match, or an empty list, the current sprite stays.
        if (m_asMapper.Length != 1)
        {
            for (int iii = 0; iii < m_asMapper.Length; iii++)
            {
                if (BuildID.Is(m_asMapper[iii]._BuildID))
                {
                    m_ImageToSwap.sprite = m_asMapper[iii]._Sprite;
                    return;
                }
            }
        }
        else
        {
            m_ImageToSwap.sprite = m_asMapper[0]._Sprite;
        }
    }
    /// <summary>
    /// Unity calls this when the component is reset in the editor; it simply re-runs the swap.
    /// </summary>
    public void Reset()
    {
        Start();
    }
}
