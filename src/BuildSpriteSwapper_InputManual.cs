/*
 * Sets a TextMeshPro input field's highlighted sprite to one fixed sprite, whatever the build.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



//------------------------------

public class BuildSpriteSwapper_InputManual : MonoBehaviour
{
    public TMP_InputField m_FieldToSwap;
    public Sprite m_Sprite;

    // Use this for initialization
    void Start()
    {
        if (null == m_FieldToSwap)
        {
            m_FieldToSwap = GetComponent<TMP_InputField>();
            m_FieldToSwap.transition = Selectable.Transition.SpriteSwap;
        }

        //------------------------------

        SpriteState sState = new SpriteState();
        // The new SpriteState leaves every other transition sprite empty.
        sState.highlightedSprite = m_Sprite;
        m_FieldToSwap.spriteState = sState;
    }
}
