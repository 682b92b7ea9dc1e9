/*
 * Sets this GameObject's active state to the opposite of its hierarchy state.
 */
using UnityEngine;

public class ToggleEnabled : MonoBehaviour
{
    public void Toggle()
    {
        this.gameObject.SetActive(!this.gameObject.activeInHierarchy);
    }
}
