/*
 * Emits repeating expanding, fading copies of a sprite around a UI element. Start picks a colour
 * by build ID, optionally builds a clipping mask child, and moves the state from Init to Ready.
 * StartPulse and StopPulse only raise request flags, which Update applies once the state is past
 * Init. While playing, Update counts down pulseInterval and starts one ExpandToFadeGameObject
 * coroutine each time it elapses; each coroutine creates, grows, fades and destroys its own
 * object. Live pulse objects are tracked so OnDisable can destroy them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PulsingButton : MonoBehaviour
{
    public enum PulseState
    {
        Init,
        Ready,
        Play,
        Stop,
    }
    public PulseState pulseState;
    public Sprite imageToExpand;

    public enum ColouringMode
    {
        Build,
        Manual,
    }
    public ColouringMode colouringMode;
    /// <summary>
    /// Stays Primary unless an entry matches BuildID.Get(); the loop does not break, so the last
    /// matching entry wins.
    /// </summary>
    ColourBank.ColourType buildColour;
    public PulseBuildColour[] pulseBuildColours;
   

    public enum PulseDrawLayer
    {
        Behind,
        InFront,
    }
    public PulseDrawLayer pulseDrawOrder;
    public float pulseInterval;
    /// <summary>
    /// Starts at pulseInterval, so the first pulse comes one full interval after playing begins.
    /// Stop only pauses the countdown, so a restart resumes from the remaining time.
    /// </summary>
    float activeTimer;

    public bool setSizeToParentSize;
    public float startingSize;
    public float endSizeMultiplier;

    public bool useMask;
    public Sprite maskObject;
    public Vector2 maskSize;
    GameObject mainMask;

    /// <summary>
    /// These flags let StartPulse and StopPulse be called before Start has run; Update applies them
    /// later.
    /// </summary>
    bool readyToPlayPulse;
    bool readyToStopPulse;
    List<GameObject> activePulses = new List<GameObject>();

    private void Start()
    {
        pulseState = PulseState.Init;
        buildColour = ColourBank.ColourType.Primary;

        for (int i = 0; i < pulseBuildColours.Length; i++)
        {
            if (BuildID.Get() == pulseBuildColours[i].buildID)
                buildColour = pulseBuildColours[i].buildColour;
        }

        activeTimer = pulseInterval;

        if(useMask == true)
        {
            mainMask = new GameObject("Shape Mask");
            mainMask.transform.SetParent(this.transform);
            RectTransform maskRect = mainMask.AddComponent<RectTransform>();
            maskRect.sizeDelta = maskSize;
            maskRect.localPosition = Vector3.zero;
            maskRect.localScale = Vector3.one;

            Image maskImage = mainMask.AddComponent<Image>();
            maskImage.sprite = maskObject;

            Mask mask = mainMask.AddComponent<Mask>();
            // The mask sprite clips the pulses parented under it without being drawn itself.
            mask.showMaskGraphic = false;
        }

        pulseState = PulseState.Ready;
    }

    void Update()
    {
        if (pulseState == PulseState.Play)
        {
            activeTimer -= Time.deltaTime;
            if (activeTimer <= 0)
            {
                StartCoroutine(ExpandToFadeGameObject());
                activeTimer = pulseInterval;
            }
        }

        // A play request is applied before a stop request, so if both arrive in the same frame the
        // state ends at Stop.
        if(readyToPlayPulse == true && pulseState != PulseState.Init)
        {
            pulseState = PulseState.Play;
            readyToPlayPulse = false;
        }

        if(readyToStopPulse == true && pulseState != PulseState.Init)
        {
            pulseState = PulseState.Stop;
            readyToStopPulse = false;
        }
    }

    public void StartPulse()
    {
        readyToPlayPulse = true;
    }

    public void StopPulse()
    {
        readyToStopPulse = true;
    }

    private void OnDisable()
    {
        // Stopping coroutines leaves pulses mid-animation, so they are destroyed here. The null
        // check skips objects already destroyed. pulseState is untouched, so re-enabling the
        // component while in Play resumes pulsing.
        StopAllCoroutines();
        for (int i = 0; i < activePulses.Count; i++)
        {
            if (activePulses[i] != null)
                Destroy(activePulses[i]);
        }
        activePulses.Clear();
    }

    IEnumerator ExpandToFadeGameObject()
    {
        GameObject pulseObj = new GameObject("Pulse Object");
        activePulses.Add(pulseObj);
        Image objImage = pulseObj.AddComponent<Image>();
        objImage.sprite = imageToExpand;

        if (useMask == true)
            pulseObj.transform.SetParent(mainMask.transform);
        else
            pulseObj.transform.SetParent(this.transform);

        // Behind makes the pulse the first sibling so it draws under the other children; InFront
        // makes it the last sibling so it draws on top. When a mask exists, the mask is moved the
        // same way.
        switch (pulseDrawOrder)
        {
            case PulseDrawLayer.Behind:
                {
                    pulseObj.transform.SetAsFirstSibling();
                    if (mainMask != null)
                        mainMask.transform.SetAsFirstSibling();
                }
                break;
            case PulseDrawLayer.InFront:
                {
                    pulseObj.transform.SetAsLastSibling();
                    if (mainMask != null)
                        mainMask.transform.SetAsLastSibling();
                }
                break;
            default: break;
        }
        RectTransform objRectTransform = pulseObj.GetComponent<RectTransform>();
        objRectTransform.localPosition = Vector3.zero;
        objRectTransform.localRotation = Quaternion.identity;
        objRectTransform.localScale = Vector3.one;
        // The pulse takes the parent's sizeDelta, or a square of side startingSize.
        if (setSizeToParentSize == true)
            objRectTransform.sizeDelta = new Vector2(this.GetComponent<RectTransform>().sizeDelta.x, GetComponent<RectTransform>().sizeDelta.y);
        else
            objRectTransform.sizeDelta = new Vector2(startingSize, startingSize);

        Color setColour = Color.white;
        switch (colouringMode)
        {
            case ColouringMode.Build:
                setColour = SolriVioUtility.SetColorFromColorType(buildColour, 1f);
                break;
            case ColouringMode.Manual:
                setColour = manualColour;
                break;
        }

        Vector2 origSizeDelta = objRectTransform.sizeDelta;

        float alphaLerpValue = 1f;
        // Alpha falls from 1 at pulseSpeed per second, so a pulse lasts about 1/pulseSpeed
        // seconds, and each side grows by about endSizeMultiplier. Example: startingSize 100,
        // endSizeMultiplier 50 and pulseSpeed 2 give about 0.5 s, ending near 150 wide.
        while (alphaLerpValue > 0)
        {
            float deltaTime = Time.deltaTime * pulseSpeed;
            objRectTransform.sizeDelta = new Vector2(objRectTransform.sizeDelta.x + (deltaTime * endSizeMultiplier), objRectTransform.sizeDelta.y + (deltaTime * endSizeMultiplier));
            alphaLerpValue -= deltaTime;
            objImage.color = new Color(setColour.r, setColour.g, setColour.b, alphaLerpValue);
            yield return new WaitForSeconds(0.01f);
        }

        objRectTransform.sizeDelta = origSizeDelta;
        activePulses.Remove(pulseObj);
        Destroy(pulseObj);
    }

    /// <summary>
    /// manualColour is read only in Manual mode. pulseSpeed scales both the fade and the growth.
    /// </summary>
    public Color manualColour = Color.white;
    public float pulseSpeed = 1.0f;
}
