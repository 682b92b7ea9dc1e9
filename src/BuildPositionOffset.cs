/*
 * Moves this object to a local position set per build edition. The first PositionOffset matching
 * the current build sets localPosition; with no match the object stays where it is.
 */
using UnityEngine;
using UnityEngine.UI;



[System.Serializable]
public class PositionOffset
{
    public EBuildID _BuildID;
    public Vector3 _VectorPos = Vector3.zero;

    public PositionOffset(EBuildID eBuildID, Vector3 v3Position)
    {
        _BuildID = eBuildID;
        _VectorPos = v3Position;
    }
}


//------------------------------

public class BuildPositionOffset : MonoBehaviour
{
    public PositionOffset[] m_asMapper;

    // Use this for initialization
    void Start()
    {
        for (int iii = 0; iii < m_asMapper.Length; iii++)
        {
            if (BuildID.Is(m_asMapper[iii]._BuildID))
            {
                // A RectTransform is set through its own reference; otherwise the plain Transform
                // takes the value, relative to its parent.
                if(gameObject.GetComponent<RectTransform>() != null)
                {
                    gameObject.GetComponent<RectTransform>().localPosition = m_asMapper[iii]._VectorPos;
                }
                else if(gameObject.GetComponent<Transform>() != null)
                {
                    gameObject.GetComponent<Transform>().localPosition = m_asMapper[iii]._VectorPos;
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
