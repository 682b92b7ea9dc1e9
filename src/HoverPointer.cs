/*
 * Changes the system cursor while the pointer is over this UI element, and only in desktop builds
 * or the editor. Interactive Buttons, Toggles and Sliders and any ScrollRect get a hand texture,
 * and interactive InputField or TMP_InputField components get an input texture. Entering also
 * enables a BobUIElement on this object or a child, and leaving disables it. Leaving, disabling or
 * destroying the object puts back the default cursor, so the custom cursor does not stay after the
 * element goes away.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Cursor textures taken from Resources in Start; on other builds they are never assigned and
    /// no cursor call is made.
    /// </summary>
    private Texture2D buttonTex;
    private Texture2D inputTex;
    private void Start()
    {
        if (BuildID.IsDesktopBuild() || BuildID.IsUnityEditor())
        {
            buttonTex = (Texture2D)Resources.LoadAsync("Cursor/zingcursor_hand").asset;
            inputTex = (Texture2D)Resources.LoadAsync("Cursor/zingcursor_input").asset;

            // A null texture restores the platform's default cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (BuildID.IsDesktopBuild() || BuildID.IsUnityEditor())
        {

            if (eventData != null)
            {


                // Hotspot 8 pixels right of the texture's top-left corner, the point that counts
                // as the click position.
                Vector2 clickPoint = new Vector2(8, 0);

                // The checks run in order and each match calls SetCursor again. On an object with
                // both a Button and an input field, the later input cursor wins.
                if (GetComponent<Button>() != null && GetComponent<Button>().interactable)
                {
                    Cursor.SetCursor(buttonTex, clickPoint, CursorMode.Auto);
                }

                if (GetComponent<Toggle>() != null && GetComponent<Toggle>().interactable)
                {
                    Cursor.SetCursor(buttonTex, clickPoint, CursorMode.Auto);
                }

                if (GetComponent<Slider>() != null && GetComponent<Slider>().interactable)
                {
                    Cursor.SetCursor(buttonTex, clickPoint, CursorMode.Auto);
                }

                if (GetComponent<ScrollRect>() != null)
                {
                    Cursor.SetCursor(buttonTex, clickPoint, CursorMode.Auto);
                }

                if (GetComponent<InputField>() != null && GetComponent<InputField>().interactable)
                {
                    Cursor.SetCursor(inputTex, clickPoint, CursorMode.Auto);
                }

                if (GetComponent<TMP_InputField>() != null && GetComponent<TMP_InputField>().interactable)
                {
                    Cursor.SetCursor(inputTex, clickPoint, CursorMode.Auto);
                }

                if (GetComponentInChildren<BobUIElement>() != null)
                {
                    GetComponentInChildren<BobUIElement>().enabled = true;
                }
            }

        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (BuildID.IsDesktopBuild() || BuildID.IsUnityEditor())
        {

            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);


            if (GetComponentInChildren<BobUIElement>() != null)
            {
                GetComponentInChildren<BobUIElement>().enabled = false;
            }

        }
    }

    private void OnDestroy()
    {
        if (BuildID.IsDesktopBuild() || BuildID.IsUnityEditor())
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
    private void OnDisable()
    {
        if (BuildID.IsDesktopBuild() || BuildID.IsUnityEditor())
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

}
