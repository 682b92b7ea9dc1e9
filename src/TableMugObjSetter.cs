/*
 * Each frame, copies the Animator's TableShow and MugShow bools onto the active state of the table
 * and mug objects' parents. Without an Animator on this object it does nothing.
 */
using UnityEngine;
public class TableMugObjSetter : MonoBehaviour
{
    public GameObject tableObj;
    public GameObject mugObj;
    private Animator cAnim;

    // Use this for initialization
    void Start()
    {
      cAnim=this.GetComponent<Animator>(); 
    }

    // Update is called once per frame
    void Update()
    {
        if(cAnim)
        {
            // The parent is toggled rather than the object itself, so anything else under that
            // parent shows and hides with it.
            tableObj.transform.parent.gameObject.SetActive(cAnim.GetBool("TableShow"));
            mugObj.transform.parent.gameObject.SetActive(cAnim.GetBool("MugShow"));
        }       
    }
}
