/*
 * Scrolls the main texture vertically while the parent's Animator has ArrowGo set, at the speed in
 * ArrowSpeed.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour
{
    public bool isEnabled;
    public Renderer rend;
    Animator animator;
    float scrollSpeed;

    float offset;
    
    void Start()
    {
        rend = GetComponent<Renderer>();
        // Needs a parent with an Animator, because Update reads it every frame.
        animator = transform.parent.GetComponent<Animator>();
    }

    void Update()
    {

        isEnabled = animator.GetBool("ArrowGo");
        if (isEnabled == true)
        {
            scrollSpeed = animator.GetFloat("ArrowSpeed");
            // The offset accumulates, so it is kept while paused and resumes from there.
            offset += Time.deltaTime * scrollSpeed;
            rend.material.SetTextureOffset("_MainTex", new Vector2(0, offset));
        }
    }
}
