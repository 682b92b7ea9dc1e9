/*
 * Gives a TextMeshPro input field the highlighted sprite of the first SpriteMapper matching the
 * current build.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



//------------------------------

public class BuildSpriteSwapper_Input : MonoBehaviour
{
    public TMP_InputField m_FieldToSwap;
    public SpriteMapper[] m_asMapper;

    // Use this for initialization
    void Start()
    {
        if (null == m_FieldToSwap)
        {
            m_FieldToSwap = GetComponent<TMP_InputField>();
            // The sprite-swap transition is forced only when the field is found here, not when it
            // is assigned in the Inspector.
            m_FieldToSwap.transition = Selectable.Transition.SpriteSwap;
        }

        //------------------------------

        for (int iii = 0; iii < m_asMapper.Length; iii++)
        {
            if (BuildID.Is(m_asMapper[iii]._BuildID))
            {
                // A fresh SpriteState replaces the whole state, so every other transition sprite
                // is left empty.
                SpriteState sState = new SpriteState();
                sState.highlightedSprite = m_asMapper[iii]._Sprite;
                m_FieldToSwap.spriteState = sState;
                break;
            }
        }
    }
}
