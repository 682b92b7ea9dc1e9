using UnityEngine;

/// <summary>
/// Turns to face the target every frame; the target must be set.
/// </summary>
public class LookAt : MonoBehaviour
{
    public Transform go;
    // Update is called once per frame
    void Update()
    {
        transform.LookAt(go.position);
    }
}
