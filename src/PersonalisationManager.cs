/*
 * Runs an avatar personalisation screen: it takes the shared personalisation data from MCP, keeps
 * a JSON snapshot of the last saved state, and lets the user step through target areas, styles,
 * palette colours, a light-to-dark slider and an environment, applying each edit to the live
 * avatar at once. Start runs SceneSetup, which hands over to ShowAvatar; that coroutine swaps in
 * the avatar model, restores the controls from the data and calls the static clothing and colour
 * helpers. Unsaved changes are found by comparing the data's JSON with the snapshot. Save sends
 * the data and refetches it to reset the snapshot, while Discard rebuilds the data from the
 * snapshot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static MCP;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The public fields are scene references. The static helpers reach the avatar through
/// AvatarController.Instance rather than through this instance, and they use only static state.
/// </summary>
public class PersonalisationManager : MonoBehaviour
{
    public Camera mainCamera;
    public Canvas localCanvas;
    public GameObject loadingPopup;
    public Back back;
    public Transform undoPopup;
    public Transform savePopup;

    /// <summary>
    /// Set when back is pressed with unsaved changes. While it is set, SavePopupDismiss and Discard
    /// restore the data and leave the screen, and a successful save also leaves.
    /// </summary>
    private bool saveAndQuit = false;

    public TextMeshProUGUI dashboardTitle;

    /// <summary>
    /// Guard read by ChangeColourSliderValue. It is cleared only while a setting is being written,
    /// so a call that arrives during that write does nothing.
    /// </summary>
    private bool listenerActive = true;

    /// <summary>
    /// Static, so the edited data outlives this component. After SceneSetup it is the same object
    /// held in MCP.appPersonalisationData, so edits change that object too, until a discard without
    /// leaving or a save gives the screen its own copy.
    /// </summary>
    private static MCP.AppPersonalisationData currentAppPersonalisationData;
    /// <summary>
    /// JSON of the last saved or restored state. UnsavedChangesDetected compares a fresh
    /// serialisation against it, and Discard rebuilds the data from it.
    /// </summary>
    private string savedDataJSON;

    /// <summary>
    /// Static, so the area last edited is still selected the next time the screen opens.
    /// ChangeTargetArea steps it through the enum between BODY and SHOES, wrapping at both ends.
    /// </summary>
    private static AvatarPersonalisationTargetArea currentTargetArea = AvatarPersonalisationTargetArea.BODY;

    public Image targetAreaIcon;
    /// <summary>
    /// Indexed by the integer value of currentTargetArea, so its order has to follow the enum
    /// order.
    /// </summary>
    public Sprite[] targetAreaSprites;

    /// <summary>
    /// Style index for the current area, or for BODY in gender-only mode. ChangeStyle keeps it
    /// below the style count of that area.
    /// </summary>
    private int currentStyleIndex = 0; // Styles to use within the slot
    public TextMeshProUGUI styleText;

    public Slider slider;
    public Image sliderColour;
    /// <summary>
    /// Compared with each slot's sibling index and also used to index colourPaletteSlots, so the
    /// array order and the sibling order have to agree.
    /// </summary>
    private int currentColourPaletteSlotIndex; // Palette slot chosen
    /// <summary>
    /// Each slot takes the palette colour at its own sibling index, so both palettes need an entry
    /// for every sibling position in use.
    /// </summary>
    public Transform[] colourPaletteSlots;
    public Color[] normalColourPalette;
    public Color[] skinColourPalette;

    public Button undoButton;
    public Button saveButton;

    public Button zenButton;
    public Button sportButton;
    public Button beachButton;
    public Button themeParkButton;

    public Transform environmentsCollection;

    /// <summary>
    /// Holds -1 until the first SetEnvironment call records the starting variant. It is updated
    /// again after a save and is the index that SetEnvironment(true) restores.
    /// </summary>
    private int savedEnvironmentIndex = -1;
    /// <summary>
    /// Variant index passed to ActivateNeededEnvironment. It is not part of the saved data, so
    /// changing it on its own never counts as an unsaved change.
    /// </summary>
    private int currentEnvironmentIndex = 0;

    public Transform debugTextContainer;
    public TextMeshProUGUI debugText;

    /// <summary>
    /// Animator of the displayed avatar, fetched in ShowAvatar. It is null while a new avatar
    /// loads, so StopAnimation and OnDestroy skip it during that time.
    /// </summary>
    private Animator currentAnimator = null;

    /// <summary>
    /// Cache of alpha map textures keyed by resource name. GetSkinAlphaMapTexture fills it, so a
    /// name shared by several arrays below loads only once.
    /// </summary>
    private static Dictionary<string, Texture2D> loadedSkinAlphaMaps = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Each array has four slots: a neutral map, then one per style. The slots hold null until
    /// SetupOpacityMaps replaces the arrays, and ChangeCurrentAvatarColour reads them at style + 1.
    /// </summary>
    private static Texture2D[] maleHeadSkinAlphaMaps = new Texture2D[4];
    private static Texture2D[] femaleHeadSkinAlphaMaps = new Texture2D[4];
    private static Texture2D[] maleBodySkinAlphaMaps = new Texture2D[4];
    private static Texture2D[] femaleBodySkinAlphaMaps = new Texture2D[4];
    private static Texture2D[] maleArmSkinAlphaMaps = new Texture2D[4];
    private static Texture2D[] femaleArmSkinAlphaMaps = new Texture2D[4];
    private static Texture2D[] maleLegSkinAlphaMaps = new Texture2D[4];
    private static Texture2D[] femaleLegSkinAlphaMaps = new Texture2D[4];

    /// <summary>
    /// When true, style edits go only to the BODY setting and cycle between two styles. In that
    /// mode GetStyleWithTargetArea answers BODY queries from the first setting in the list.
    /// </summary>
    private static bool onlyUseGenderStyle = false; // Only 2 styles available depending on avatar gender

    private void Start()
    {
        // Builds the title from two localised strings, with the first in bold, before the setup
        // coroutine starts.
        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_personalize");
        StartCoroutine(SceneSetup());
    }

    private void Update()
    {
        // Rebuilt every frame, but only in debug mode and only once SceneSetup has assigned the
        // data, because UpdateDebugText reads that data directly.
        if (MCP.isDebug && currentAppPersonalisationData != null)
            UpdateDebugText();

        // The button tint is refreshed only while no popup is open and an avatar other than index
        // 0 is in place. Index 0 is the same one that ShowAvatar waits to leave before it
        // continues.
        if (!loadingPopup.gameObject.activeInHierarchy && !undoPopup.gameObject.activeInHierarchy && !savePopup.gameObject.activeInHierarchy && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
            UpdateUndoAndSaveButtonColours();

        // Checked every frame because environments can be switched on or off from several places,
        // including static callers of ActivateNeededEnvironment.
        ProcessSkyboxOnCamera(mainCamera, environmentsCollection);
    }

    /// <summary>
    /// If any environment child is active, the camera shows the skybox behind a transparent white
    /// background; otherwise it clears to the primary light theme colour. An unknown environment
    /// type leaves every child inactive, so in that case this falls back to the solid colour.
    /// </summary>
    public static void ProcessSkyboxOnCamera(Camera camera, Transform environments)
    {
        bool individualEnvironmentActive = false;
        for (int i = 0; i < environments.childCount; i++)
        {
            if (environments.GetChild(i).gameObject.activeInHierarchy)
            {
                individualEnvironmentActive = true;
                break;
            }
        }

        if (individualEnvironmentActive)
        {
            camera.clearFlags = CameraClearFlags.Skybox;
            camera.backgroundColor = new Color(1, 1, 1, 0);
        }
        else
        {
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.PrimaryLight);
        }
    }

    /// <summary>
    /// Both buttons turn primary when UnsavedChangesDetected reports a difference and light grey
    /// otherwise. The colour therefore shows whether undo or save would have any effect.
    /// </summary>
    private void UpdateUndoAndSaveButtonColours()
    {
        if (UnsavedChangesDetected())
        {
            undoButton.GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Primary);
            saveButton.GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Primary);
        }
        else
        {
            undoButton.GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyLight);
            saveButton.GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyLight);
        }
    }

    private void OnDestroy()
    {
        // Applies only when an avatar other than index 0 was set up and an animator was found. The
        // parent of the animator's object is switched off rather than left running.
        if (AvatarController.Instance.GetCurrentAvatarIndex() != 0 && currentAnimator != null)
        {
            // To stop avatar ending up in T-pose
            currentAnimator.transform.parent.gameObject.SetActive(false);
        }
    }

    #region SCENE_SETUP

    /// <summary>
    /// With unsaved changes, this opens the save popup and sets saveAndQuit, so whichever choice
    /// the user makes there ends by leaving the screen. Without changes, it stops the turn
    /// animation and goes back at once.
    /// </summary>
    public void BackProcess()
    {
        if (UnsavedChangesDetected())
        {
            saveAndQuit = true;
            ToggleSavePopup();
            return;
        }

        StopAnimation();
        back.BackButton();
    }

    /// <summary>
    /// Shows the loading popup, waits one frame if a LoadingCanvas object exists, then waits a
    /// further 0.75 seconds before taking the data and its snapshot. The snapshot is taken before
    /// ShowAvatar runs, so any values that setup rewrites are compared against the data as it
    /// arrived.
    /// </summary>
    private IEnumerator SceneSetup()
    {
        MCP.Log("Setting Animator and Animator Controller to default as D", 1);
        loadingPopup.SetActive(true);
        if (GameObject.Find("LoadingCanvas") != null)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.75f);

        currentAppPersonalisationData = MCP.appPersonalisationData;
        savedDataJSON = JsonMapper.ToJson(currentAppPersonalisationData);

        StartCoroutine(ShowAvatar());
    }

    /// <summary>
    /// The first BODY setting decides the model: style 0 (male, per IsMaleAvatar) gives 9, any
    /// other style gives 8, and data without a BODY setting gives 9. Both results are above 7,
    /// which ChangeCurrentAvatarColour treats as the model with CC_ meshes.
    /// </summary>
    public static int GetNeededAvatarIndexForPersonalisationData(AppPersonalisationData data)
    {
        int avatarIndex = -1;
        foreach (AvatarPersonalisationSettingsData setting in data.avatarPersonalisation)
        {
            if (setting.targetArea == AvatarPersonalisationTargetArea.BODY)
            {
                if (MCP.isDebug)
                {
                    if (avatarIndex != -1)
                        return avatarIndex;
                }

                return IsMaleAvatar(data) ? 9 : 8;
            }
        }

        return 9;
    }

    /// <summary>
    /// Loads the avatar for the current data and reapplies everything. avatarOnly skips the
    /// environment and the restoring of controls from the data, which ChangeStyle relies on after a
    /// gender change. leavingScreen makes it go back once the avatar is restored instead of
    /// starting the turn animation, which Discard uses when quitting.
    /// </summary>
    private IEnumerator ShowAvatar(bool avatarOnly = false, bool leavingScreen = false)
    {
        StopAnimation();
        currentAnimator = null;

        loadingPopup.gameObject.SetActive(true);

        // The index depends on the BODY style, so a gender change swaps to a different model here.
        AvatarController.Instance.ChangeAvatar(GetNeededAvatarIndexForPersonalisationData(currentAppPersonalisationData));

        // Waits until AvatarController reports a loaded avatar whose index is not 0, because the
        // steps below walk the new model's hierarchy.
        while (AvatarController.Instance.currentAvatar == null || AvatarController.Instance.GetCurrentAvatarIndex() == 0)
        {
            yield return null;
        }

        AvatarController.Instance.SetDefaultAnimationController();
        AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Sessions);

        // This section is setup this way so the animation doesn't look like T-pose for half a second when loading
        {
            // The animator is the first child of AvatarController's first child. The static
            // clothing and colour helpers use the same path.
            currentAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
            foreach (SkinnedMeshRenderer skin in currentAnimator.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                skin.enabled = false;
            }

            // The environment and controls are set before the colour pass because
            // SetPersonalisationWithUserData rewrites the colourValues of the current area, which
            // ChangeCurrentAvatarColours then applies.
            if (!avatarOnly)
            {
                SetEnvironment();
                SetPersonalisationWithUserData();
            }

            ChangeCurrentAvatarColours(currentAppPersonalisationData);

            foreach (SkinnedMeshRenderer skin in currentAnimator.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                skin.enabled = true;
            }
        }

        loadingPopup.SetActive(false);

        if (leavingScreen)
        {
            Back.click = false;
            back.BackButton();
        }
        else
        {
            // Reactivates the avatar root, which OnDestroy switches off when the screen is left.
            currentAnimator.transform.parent.gameObject.SetActive(true);
            StartAnimation();
        }
    }

    private void StopAnimation()
    {
        // Clears the animator's PersonalisationTurnOnSpot flag; StartAnimation sets it again. Both
        // methods do nothing while no animator is assigned.
        if (currentAnimator != null)
        {
            currentAnimator.SetBool("PersonalisationTurnOnSpot", false);
        }
    }

    private void StartAnimation()
    {
        if (currentAnimator != null)
        {
            currentAnimator.SetBool("PersonalisationTurnOnSpot", true);
        }
    }

    // Sets current variables to match user saved personalisation data
    private void SetPersonalisationWithUserData()
    {
        // Walks every setting. Only the entry for currentTargetArea fills the slider, icon and
        // palette slot, while in gender-only mode the BODY entry supplies the style index.
        foreach (AvatarPersonalisationSettingsData setting in currentAppPersonalisationData.avatarPersonalisation)
        {
            if (onlyUseGenderStyle && setting.targetArea == AvatarPersonalisationTargetArea.BODY)
                currentStyleIndex = setting.style;

            if (setting.targetArea == currentTargetArea)
            {
                if (!onlyUseGenderStyle)
                    currentStyleIndex = setting.style;
                // If ChangeColourSliderValue is wired to the slider's change event, this
                // assignment also runs it whenever the value differs.
                slider.value = setting.sliderValue;
                // sliderColour still holds the previous palette tint at this point.
                // SetColourPalettes below sets the new tint and recomputes colourValues, so the
                // final stored value comes from there.
                Color getCurrentSliderValue = GetLerpingColourForSlider();
                setting.colourValues = new int[3] {Mathf.RoundToInt(getCurrentSliderValue.r * 255), Mathf.RoundToInt(getCurrentSliderValue.g * 255), Mathf.RoundToInt(getCurrentSliderValue.b * 255)};
                targetAreaIcon.sprite = targetAreaSprites[(int)currentTargetArea];
                currentColourPaletteSlotIndex = setting.colourPaletteID;
            }
        }

        // The palettes are refreshed first, so the slider tint and colourValues are current before
        // SetStyle writes the style back and shows its name.
        SetColourPalettes();
        SetStyle();
    }

    public void ChangeTargetArea(int direction)
    {
        // Plays button click audio
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // A positive direction moves to the next area; anything else, zero included, moves to the
        // previous one. The wrap assumes BODY is the first member of the enum and SHOES the last.
        // After the move, the controls are reloaded from that area's setting.
        if (direction > 0)
        {
            if (currentTargetArea == AvatarPersonalisationTargetArea.SHOES)
            {
                currentTargetArea = AvatarPersonalisationTargetArea.BODY;
            }
            else
            {
                currentTargetArea++;
            }
        }
        else
        {
            if (currentTargetArea == AvatarPersonalisationTargetArea.BODY)
            {
                currentTargetArea = AvatarPersonalisationTargetArea.SHOES;
            }
            else
            {
                currentTargetArea--;
            }
        }

        SetPersonalisationWithUserData();
    }

    private void SetStyle()
    {
        // Writes currentStyleIndex back into the data first. The name key then uses the 1-based
        // style number, so hair style index 2 gives avatar_hair_style03. SHOES has no styles and
        // shows a literal dash, which is not passed through MCP.Text.
        SetStyleWithTargetArea();

        string tagDisplayName = "";

        if (onlyUseGenderStyle)
        {
            tagDisplayName = "avatar_gender_style0" + (currentStyleIndex + 1).ToString();
        }
        else
        {
            if (currentTargetArea == AvatarPersonalisationTargetArea.HAIR)
            {
                tagDisplayName = "avatar_hair_style0" + (currentStyleIndex + 1).ToString();
            }
            else if (currentTargetArea == AvatarPersonalisationTargetArea.BODY)
            {
                tagDisplayName = "avatar_gender_style0" + (currentStyleIndex + 1).ToString();
            }
            else if (currentTargetArea == AvatarPersonalisationTargetArea.TOP)
            {
                tagDisplayName = "avatar_top_style0" + (currentStyleIndex + 1).ToString();
            }
            else if (currentTargetArea == AvatarPersonalisationTargetArea.BOTTOMS)
            {
                tagDisplayName = "avatar_trousers_style0" + (currentStyleIndex + 1).ToString();
            }
            else
            {
                tagDisplayName = "-";
            }
        }

        SetStyleText(tagDisplayName != "-" ? MCP.Text(tagDisplayName) : tagDisplayName);
    }

    private static bool IsMaleAvatar(AppPersonalisationData data)
    {
        // BODY style 0 counts as male. When there is no BODY setting, GetStyleWithTargetArea
        // returns 0, so that data is also treated as male.
        int style = GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.BODY);
        // Male avatar

        return style == 0;
    }

    public static int GetStyleWithTargetArea(AppPersonalisationData data, AvatarPersonalisationTargetArea targetArea)
    {
        // Returns the style of the first setting for the area, or 0 when none matches. In
        // gender-only mode, a BODY query returns the style of the first setting in the list
        // whatever its area, and every other area returns 0.
        foreach (AvatarPersonalisationSettingsData data_ in data.avatarPersonalisation)
        {
            if (onlyUseGenderStyle)
            {
                if (targetArea == AvatarPersonalisationTargetArea.BODY)
                    return data_.style;
            }
            else
            {
                if (data_.targetArea == targetArea)
                    return data_.style;
            }
        }

        return 0;
    }

    private void SetStyleWithTargetArea()
    {
        // Stores currentStyleIndex in every matching setting. That is the BODY setting in
        // gender-only mode, otherwise the setting for the current area.
        foreach (AvatarPersonalisationSettingsData data in currentAppPersonalisationData.avatarPersonalisation)
        {
            if (onlyUseGenderStyle)
            {
                if (data.targetArea == AvatarPersonalisationTargetArea.BODY)
                    data.style = currentStyleIndex;
            }
            else
            {
                if (data.targetArea == currentTargetArea)
                    data.style = currentStyleIndex;
            }
        }
    }

    // Updates currentStyleIndex
    public void ChangeStyle(int direction)
    {
        // Ignored while an avatar is still loading, since ShowAvatar is then partway through
        // swapping the model.
        if (AvatarController.Instance.currentAvatar == null || AvatarController.Instance.GetCurrentAvatarIndex() == 0)
        {
            return;
        }

        int newStyleCount;
        // In gender-only mode, every change cycles between two styles and reloads the avatar,
        // because the style chooses between the male and female models.
        if (onlyUseGenderStyle)
        {
            newStyleCount = 2;
            // Plays button click audio
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

            //Increases or decreases the style count depending on the direction and updates the current style
            if (direction > 0)
            {
                // Forward wraps from the last style to 0, and backward wraps from 0 to the last.
                // With two styles, 1 forward gives 0 and 0 backward gives 1.
                if (currentStyleIndex + 1 > newStyleCount - 1)
                {
                    currentStyleIndex = 0;
                }
                else
                {
                    currentStyleIndex += 1;
                }
            }
            else
            {
                if (currentStyleIndex - 1 < 0)
                {
                    currentStyleIndex = newStyleCount - 1;
                }
                else
                {
                    currentStyleIndex -= 1;
                }
            }

            SetStyle();
            StartCoroutine(ShowAvatar(true));
        }
        else
        {
            newStyleCount = 0;
            // The style counts match the name tables in SetHairAndClothing (six hair, three tops,
            // three bottoms) plus the two BODY genders. SHOES keeps 0, so nothing happens and no
            // click plays.
            switch (currentTargetArea)
            {
                case AvatarPersonalisationTargetArea.HAIR:
                    newStyleCount = 6;
                    break;
                case AvatarPersonalisationTargetArea.BODY:
                    newStyleCount = 2;
                    break;
                case AvatarPersonalisationTargetArea.TOP:
                    newStyleCount = 3;
                    break;
                case AvatarPersonalisationTargetArea.BOTTOMS:
                    newStyleCount = 3;
                    break;
                default:
                    break;
            }

            if (newStyleCount > 0)
            {
                // Plays button click audio
                SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

                //Increases or decreases the style count depending on the direction and updates the current style
                if (direction > 0)
                {
                    // Example: hair at index 5 moving forward becomes 0, and a top at index 0
                    // moving backward becomes 2.
                    if (currentStyleIndex + 1 > newStyleCount - 1)
                    {
                        currentStyleIndex = 0;
                    }
                    else
                    {
                        currentStyleIndex += 1;
                    }
                }
                else
                {
                    if (currentStyleIndex - 1 < 0)
                    {
                        currentStyleIndex = newStyleCount - 1;
                    }
                    else
                    {
                        currentStyleIndex -= 1;
                    }
                }

                SetStyle();
                // Hair and clothing changes only toggle and recolour child meshes on the current
                // model.
                ChangeCurrentAvatarColours(currentAppPersonalisationData);

                // A BODY change switches between avatar models 8 and 9, so the avatar is reloaded
                // without touching the environment or the controls.
                if (currentTargetArea == AvatarPersonalisationTargetArea.BODY)
                    StartCoroutine(ShowAvatar(true));
            }
        }
    }

    private void SetStyleText(string text)
    {
        styleText.text = text;
    }

    private void SetColourPalette(Transform slot, int index)
    {
        // BODY uses the skin palette and every other area uses the normal palette. The index is
        // the slot's sibling position, and the selected and unselected images both get the same
        // colour.
        if (currentTargetArea == AvatarPersonalisationTargetArea.BODY)
        {
            slot.Find("ColourSlot").Find("ColourUnselected").GetComponent<Image>().color = skinColourPalette[index];
            slot.Find("ColourSlot").Find("ColourSelected").GetComponent<Image>().color = skinColourPalette[index];
        }
        else
        {
            slot.Find("ColourSlot").Find("ColourUnselected").GetComponent<Image>().color = normalColourPalette[index];
            slot.Find("ColourSlot").Find("ColourSelected").GetComponent<Image>().color = normalColourPalette[index];
        }
    }

    private void SetColourPaletteSlot(Transform slot, bool active)
    {
        // Shows the selected image when active and the unselected image otherwise.
        slot.Find("ColourSlot").Find("ColourUnselected").gameObject.SetActive(!active);
        slot.Find("ColourSlot").Find("ColourSelected").gameObject.SetActive(active);
    }

    private void SetColourPalettes()
    {
        // Colours and highlights every slot, then tints the slider with the chosen slot's colour.
        // The tint has to be set before GetLerpingColourForSlider runs, because the current area's
        // colourValues are derived from it. The result is applied to the avatar straight away.
        foreach (Transform slot in colourPaletteSlots)
        {
            SetColourPalette(slot, slot.GetSiblingIndex());
            SetColourPaletteSlot(slot, slot.GetSiblingIndex() == currentColourPaletteSlotIndex);
        }

        // The tint is read back from the image that SetColourPalette has just coloured, so it
        // follows the palette for the current area.
        SetColourSlider(colourPaletteSlots[currentColourPaletteSlotIndex].Find("ColourSlot").Find("ColourUnselected").GetComponent<Image>().color);

        foreach (AvatarPersonalisationSettingsData setting in currentAppPersonalisationData.avatarPersonalisation)
        {
            if (setting.targetArea == currentTargetArea)
            {
                Color getCurrentSliderValue = GetLerpingColourForSlider();
                setting.colourValues = new int[3] {Mathf.RoundToInt(getCurrentSliderValue.r * 255), Mathf.RoundToInt(getCurrentSliderValue.g * 255), Mathf.RoundToInt(getCurrentSliderValue.b * 255)};
            }
        }
        ChangeCurrentAvatarColours(currentAppPersonalisationData);
    }

    public void ChangeColourPaletteSlot(int index)
    {
        // Reselecting the slot already chosen does nothing and plays no click. Otherwise the
        // palette index is stored on the current area's setting, and the palettes, slider tint and
        // colourValues are refreshed.
        if (currentColourPaletteSlotIndex != index)
        {
            // Plays button click audio
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

            currentColourPaletteSlotIndex = index;

            foreach (AvatarPersonalisationSettingsData setting in currentAppPersonalisationData.avatarPersonalisation)
            {
                if (setting.targetArea == currentTargetArea)
                {
                    setting.colourPaletteID = currentColourPaletteSlotIndex;
                }
            }

            SetColourPalettes();
        }
    }

    // Used in Unity Inspector when sliding slider
    public void ChangeColourSliderValue()
    {
        // Copies the slider position into the current area's setting, recomputes its colourValues
        // and recolours the avatar.
        if (listenerActive)
        {
            foreach (AvatarPersonalisationSettingsData setting in currentAppPersonalisationData.avatarPersonalisation)
            {
                if (setting.targetArea == currentTargetArea)
                {
                    listenerActive = false;
                    setting.sliderValue = slider.value;
                    Color getCurrentSliderValue = GetLerpingColourForSlider();
                    setting.colourValues = new int[3] {Mathf.RoundToInt(getCurrentSliderValue.r * 255), Mathf.RoundToInt(getCurrentSliderValue.g * 255), Mathf.RoundToInt(getCurrentSliderValue.b * 255)};
                    listenerActive = true;
                }
            }

            ChangeCurrentAvatarColours(currentAppPersonalisationData);
        }
    }

    private void SetColourSlider(Color color)
    {
        sliderColour.color = color;
    }

    private void SetColourSliderValue(float value)
    {
        slider.value = value;
    }

    private Color GetLerpingColourForSlider()
    {
        // Maps the slider to a shade of the palette colour. At 0.5 the colour is unchanged; above
        // 0.5 it blends toward white, reaching white at 1, and below 0.5 it blends toward black,
        // reaching black at 0. Example: red at 0.75 gives Lerp(red, white, 0.5) = (1, 0.5, 0.5),
        // which callers store as {255, 128, 128}.
        return (slider.value > 0.5f) ? Color.Lerp(sliderColour.color, Color.white, (slider.value - 0.5f) / 0.5f) : Color.Lerp(sliderColour.color, Color.black, (0.5f - slider.value) / 0.5f);
    }

    public void ChangeEnvironment(string identifier)
    {
        // Choosing the environment already stored does nothing. Otherwise the type string is
        // stored, and the matching environment and button highlight are applied.
        if (currentAppPersonalisationData.environmentType != identifier)
        {
            // Plays button click audio
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

            currentAppPersonalisationData.environmentType = identifier;

            SetEnvironment();
        }
    }

    public static int GetNeededEnvironmentIndexForHomeAndPersonalisationScreen(string environmentType)
    {
        // Every environment type, known or not, maps to variant 1, the second name in each group
        // of ActivateNeededEnvironment.
        switch (environmentType)
        {
            case "zen":
                return 1;
            case "beach":
                return 1;
            case "sport":
                return 1;
            case "theme_park":
                return 1;
            default:
                break;
        }

        return 1;
    }

    private void SetEnvironment(bool forceSavedIndex = false)
    {
        // Highlights the button for the current type, picks the variant index and activates that
        // environment. forceSavedIndex replaces the index with the one recorded at load or save.
        // The first call, made while savedEnvironmentIndex is still -1, records the index it
        // chose.
        SetEnvironmentButton(zenButton, currentAppPersonalisationData.environmentType == "zen");
        SetEnvironmentButton(beachButton, currentAppPersonalisationData.environmentType == "beach");
        SetEnvironmentButton(sportButton, currentAppPersonalisationData.environmentType == "sport");
        SetEnvironmentButton(themeParkButton, currentAppPersonalisationData.environmentType == "theme_park");

        currentEnvironmentIndex = GetNeededEnvironmentIndexForHomeAndPersonalisationScreen(currentAppPersonalisationData.environmentType);
        if (forceSavedIndex)
            currentEnvironmentIndex = savedEnvironmentIndex;
        if (savedEnvironmentIndex == -1)
            savedEnvironmentIndex = currentEnvironmentIndex;

        ActivateNeededEnvironment(environmentsCollection, currentAppPersonalisationData, currentEnvironmentIndex);
    }

    public static void ActivateNeededEnvironment(Transform environments, AppPersonalisationData data, int environmentIndex)
    {
        // Builds the child name from the type and the variant: 0 and 1 pick the first two names,
        // and any other index picks the third. The Oblavan Sessions product appends Mobile, so
        // beach at index 1 becomes TropicalIsland2Mobile. Only children with that exact name are
        // turned on and all others are turned off; an unknown type starts from an empty name.
        string environmentName = "";

        switch (data.environmentType)
        {
            case "zen":
                switch (environmentIndex)
                {
                    case 0:
                        environmentName = "PondGarden";
                        break;
                    case 1:
                        environmentName = "ZenGarden";
                        break;
                    default:
                        environmentName = "ZenCastle";
                        break;
                }
                break;
            case "beach":
                switch (environmentIndex)
                {
                    case 0:
                        environmentName = "TropicalIsland";
                        break;
                    case 1:
                        environmentName = "TropicalIsland2";
                        break;
                    default:
                        environmentName = "TropicalIsland3";
                        break;
                }
                break;
            case "sport":
                switch (environmentIndex)
                {
                    case 0:
                        environmentName = "Sport1";
                        break;
                    case 1:
                        environmentName = "Sport2";
                        break;
                    default:
                        environmentName = "Sport3";
                        break;
                }
                break;
            case "theme_park":
                switch (environmentIndex)
                {
                    case 0:
                        environmentName = "ThemePark1";
                        break;
                    case 1:
                        environmentName = "ThemePark2";
                        break;
                    default:
                        environmentName = "ThemePark3";
                        break;
                }
                break;
            default:
                environmentName = "";
                break;
        }

        if (MCP.Constants.GetProductName() == "Oblavan Sessions")
            environmentName += "Mobile";

        for (int i = 0; i < environments.childCount; i++)
        {
            environments.GetChild(i).gameObject.SetActive(environments.GetChild(i).name == environmentName);
        }
    }

    public static void TurnOffAllEnvironments(Transform environments)
    {
        // Turns off every environment child.
        for (int i = 0; i < environments.childCount; i++)
        {
            environments.GetChild(i).gameObject.SetActive(false);
        }
    }

    public static void TurnOffAllEnvironmentsGameObject()
    {
        // Looks up the Environments object by name. GameObject.Find only returns active objects,
        // so nothing happens when that object is missing or inactive.
        if (GameObject.Find("Environments") != null)
            TurnOffAllEnvironments(GameObject.Find("Environments").transform);
    }

    private void SetEnvironmentButton(Button button, bool isActive)
    {
        // The selected environment gets a green backing, and the others get the primary theme
        // colour.
        Color iconBackingColor = isActive == true ? Color.green : SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Primary);
        button.transform.Find("IconOutline").Find("IconBacking").GetComponent<Image>().color = iconBackingColor;
    }

    // Debug
    private void UpdateDebugText()
    {
        // Rebuilds the debug text from scratch: the time the data was added, the environment type,
        // and one line per target area.
        debugText.text = "";
        debugText.text += "Date Time Added: " + SolriVioUtility.GetDateTimeString(DateTime.Parse(currentAppPersonalisationData.dateTimeAddedDeviceTime));
        debugText.text += "\nEnvironment: " + currentAppPersonalisationData.environmentType;
        AddDebugTextForAvatarTargetArea(AvatarPersonalisationTargetArea.BODY);
        AddDebugTextForAvatarTargetArea(AvatarPersonalisationTargetArea.HAIR);
        AddDebugTextForAvatarTargetArea(AvatarPersonalisationTargetArea.TOP);
        AddDebugTextForAvatarTargetArea(AvatarPersonalisationTargetArea.BOTTOMS);
        AddDebugTextForAvatarTargetArea(AvatarPersonalisationTargetArea.SHOES);
    }

    private void AddDebugTextForAvatarTargetArea(AvatarPersonalisationTargetArea targetArea)
    {
        AvatarPersonalisationSettingsData data = GetDataForTargetArea(currentAppPersonalisationData, targetArea);

        // Style and palette numbers are shown 1-based, and areas with no setting are left out.
        if (data != null)
            debugText.text += "\n" + targetArea.ToString() + " - Style: " + (data.style + 1) + ", Colour Palette ID: " + (data.colourPaletteID + 1) + ", Slider Value: " + data.sliderValue + ", Colour Values [R G B]: " + JsonMapper.ToJson(data.colourValues);
    }

    public AvatarPersonalisationSettingsData GetDataForTargetArea(AppPersonalisationData data, AvatarPersonalisationTargetArea targetArea)
    {
        // Returns the first setting for the area, or null when there is none.
        foreach (AvatarPersonalisationSettingsData data_ in data.avatarPersonalisation)
        {
            if (data_.targetArea == targetArea)
            {
                return data_;
            }
        }

        return null;
    }

    #endregion

    public void DiscardButtonClick()
    {
        // The undo popup opens only when there is something to undo.
        if (UnsavedChangesDetected())
        {
            ToggleUndoPopup();
        }
    }

    public void Discard()
    {
        // Plays button click audio
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // With saveAndQuit set, the data is restored from the snapshot into one object shared with
        // MCP, and the avatar is rebuilt before the screen is left. Otherwise the undo popup
        // closes, MCP and the screen each get their own restored copy, and the avatar and controls
        // are rebuilt in place.
        if (saveAndQuit)
        {
            ToggleSavePopup(false);

            MCP.appPersonalisationData = JsonMapper.ToObject<AppPersonalisationData>(savedDataJSON);
            currentAppPersonalisationData = MCP.appPersonalisationData;

            savedDataJSON = JsonMapper.ToJson(currentAppPersonalisationData);

            StartCoroutine(ShowAvatar(false, true));
        }
        else
        {
            ToggleUndoPopup(false);

            bool needToSetEnvironment = false;
            // The environment has to be compared before currentAppPersonalisationData is
            // overwritten, because afterwards both sides would be equal.
            if (currentAppPersonalisationData.environmentType != JsonMapper.ToObject<AppPersonalisationData>(savedDataJSON).environmentType)
                needToSetEnvironment = true;

            MCP.appPersonalisationData = JsonMapper.ToObject<AppPersonalisationData>(savedDataJSON);
            currentAppPersonalisationData = JsonMapper.ToObject<AppPersonalisationData>(savedDataJSON);

            // Reserialising the restored object keeps the snapshot in step with the data, so
            // UnsavedChangesDetected reports no change right after a discard.
            savedDataJSON = JsonMapper.ToJson(currentAppPersonalisationData);

            // Applies the saved variant index for the restored type. ShowAvatar below then runs
            // SetEnvironment again without forcing that index.
            if (needToSetEnvironment)
                SetEnvironment(true);

            StartCoroutine(ShowAvatar());
        }

    }

    public void SaveButtonClick()
    {
        // The save popup opens only when there is something to save.
        if (UnsavedChangesDetected())
        {
            ToggleSavePopup();
        }
    }

    public void Save()
    {
        // Plays button click audio
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // The popup closes without a second click sound. The loading popup is then shown, and the
        // data is sent with a retry count of 0; a failure goes to
        // UpdateAppPersonalisationDataFailed.
        ToggleSavePopup(false);

        loadingPopup.SetActive(true);
        StartCoroutine(MCP.UpdateAppPersonalisationData(UpdateAppPersonalisationDataSuccess, UpdateAppPersonalisationDataFailed, currentAppPersonalisationData, 0));
    }

    private void UpdateAppPersonalisationDataSuccess()
    {
        loadingPopup.SetActive(false);
        loadingPopup.SetActive(true);
        // After the update succeeds, the data is fetched again so the snapshot comes from what MCP
        // holds after the round trip. A fetch failure goes to GetAppPersonalisationDataFailed.
        StartCoroutine(MCP.GetAppPersonalisationData(RefreshAppPersonalisation, GetAppPersonalisationDataFailed, 0));
    }

    private void RefreshAppPersonalisation()
    {
        loadingPopup.SetActive(false);

        // A JSON round trip gives the screen its own copy, so later edits no longer change
        // MCP.appPersonalisationData until the next save.
        currentAppPersonalisationData = JsonMapper.ToObject<AppPersonalisationData>(JsonMapper.ToJson(MCP.appPersonalisationData));
        savedDataJSON = JsonMapper.ToJson(currentAppPersonalisationData);

        // The variant shown now becomes the one SetEnvironment(true) returns to.
        savedEnvironmentIndex = currentEnvironmentIndex;

        if (saveAndQuit)
        {
            StopAnimation();
            Back.click = false;
            back.BackButton();
        }
    }

    public void ToggleDebug()
    {
        // Plays button click audio
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        debugTextContainer.gameObject.SetActive(!debugTextContainer.gameObject.activeInHierarchy);
    }

    public void DebugMoveToNextEnvironment()
    {
        // Plays button click audio
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // Debug helper that cycles the variant index through 0, 1 and 2 for the current type. The
        // index is not part of the data, so this does not mark anything as changed.
        if (currentEnvironmentIndex == 2)
        {
            currentEnvironmentIndex = 0;
        }
        else
        {
            currentEnvironmentIndex += 1;
        }

        ActivateNeededEnvironment(environmentsCollection, currentAppPersonalisationData, currentEnvironmentIndex);
    }

    public static void ChangeCurrentAvatarColours(AppPersonalisationData data)
    {
        // Applies the whole data to the live avatar. It first shows the matching hair and clothing
        // pieces, then colours each setting's area in list order. An avatar must already be loaded
        // under AvatarController, because both helpers walk its hierarchy.
        SetHairAndClothing(data);

        foreach (AvatarPersonalisationSettingsData setting in data.avatarPersonalisation)
        {
            ChangeCurrentAvatarColour(data, setting.targetArea, setting.colourValues);
        }
    }

    /// <summary>
    /// Among the animator's children whose names contain the hair, top or bottoms prefix, this
    /// turns on the one named for the chosen style and turns the others of that kind off. The
    /// tables differ by gender: top style 1 is AvatarTop_LongSleeves on the male model and
    /// AvatarTop_TShirt on the female one.
    /// </summary>
    private static void SetHairAndClothing(AppPersonalisationData data)
    {
        int hairClothingStyleIndex = GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.HAIR);
        int topClothingStyleIndex = GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.TOP);
        int bottomClothingStyleIndex = GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.BOTTOMS);

        string[] hairClothingStyleNames = new string[6];
        string[] topClothingStyleNames = new string[3];
        string[] bottomClothingStyleNames = new string[3];
        // The table lengths match the style counts in ChangeStyle, so styles stored by that method
        // index within range.
        if (IsMaleAvatar(data))
        {
            // Male avatar
            hairClothingStyleNames = new string[6] { "AvatarHair_Standard", "AvatarHair_Mohawk", "AvatarHair_Quiff", "AvatarHair_ManBun", "AvatarHair_Curly", "AvatarHair_VShort" };
            topClothingStyleNames = new string[3] { "AvatarTop_TShirt", "AvatarTop_LongSleeves", "AvatarTop_Hoodie" };
            bottomClothingStyleNames = new string[3] { "AvatarBottoms_Shorts", "AvatarBottoms_Leggings", "AvatarBottoms_Joggers" };
        }
        else
        {
            // Female avatar
            hairClothingStyleNames = new string[6] { "AvatarHair_Long", "AvatarHair_Bob", "AvatarHair_Styled", "AvatarHair_Ponytail", "AvatarHair_PomPom", "AvatarHair_VShort" };
            topClothingStyleNames = new string[3] { "AvatarTop_Vest", "AvatarTop_TShirt", "AvatarTop_Hoodie" };
            bottomClothingStyleNames = new string[3] { "AvatarBottoms_Shorts", "AvatarBottoms_Leggings", "AvatarBottoms_Joggers" };
        }

        Animator currentAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
        for (int i = 0; i < currentAnimator.transform.childCount; i++)
        {
            if (currentAnimator.transform.GetChild(i).name.Contains("AvatarHair_"))
            {
                currentAnimator.transform.GetChild(i).gameObject.SetActive(currentAnimator.transform.GetChild(i).name == hairClothingStyleNames[hairClothingStyleIndex]);
            }
            if (currentAnimator.transform.GetChild(i).name.Contains("AvatarTop_"))
            {
                currentAnimator.transform.GetChild(i).gameObject.SetActive(currentAnimator.transform.GetChild(i).name == topClothingStyleNames[topClothingStyleIndex]);
            }
            if (currentAnimator.transform.GetChild(i).name.Contains("AvatarBottoms_"))
            {
                currentAnimator.transform.GetChild(i).gameObject.SetActive(currentAnimator.transform.GetChild(i).name == bottomClothingStyleNames[bottomClothingStyleIndex]);
            }
        }
    }

    /// <summary>
    /// Collects the meshes for one area and paints them with colourValues, scaled from 0-255 and
    /// with alpha 1. Models above index 7 are searched among the animator's children by CC_ name or
    /// style prefix, so every variant is coloured, active or not. Other models use fixed meshes
    /// under Female01:Meshes_GRP, and an area with no case collects nothing.
    /// </summary>
    private static void ChangeCurrentAvatarColour(AppPersonalisationData data, AvatarPersonalisationTargetArea targetArea, int[] colourValues)
    {
        List<Transform> meshes = new List<Transform>();

        Animator currentAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();

        switch (targetArea)
        {
            case AvatarPersonalisationTargetArea.HAIR:
                if (AvatarController.Instance.GetCurrentAvatarIndex() > 7)
                {
                    for (int i = 0; i < currentAnimator.transform.childCount; i++)
                    {
                        if (currentAnimator.transform.GetChild(i).name == "CC_Hair" || currentAnimator.transform.GetChild(i).name.Contains("AvatarHair_"))
                        {
                            meshes.Add(currentAnimator.transform.GetChild(i));
                        }
                    }
                }
                else
                {
                    meshes.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Hair"));
                }
                break;
            case AvatarPersonalisationTargetArea.TOP:
                if (AvatarController.Instance.GetCurrentAvatarIndex() > 7)
                {
                    for (int i = 0; i < currentAnimator.transform.childCount; i++)
                    {
                        if (currentAnimator.transform.GetChild(i).name == "CC_Top" || currentAnimator.transform.GetChild(i).name.Contains("AvatarTop_"))
                        {
                            meshes.Add(currentAnimator.transform.GetChild(i));
                        }
                    }
                }
                else
                {
                    meshes.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Tops"));
                }
                break;
            case AvatarPersonalisationTargetArea.BOTTOMS:
                if (AvatarController.Instance.GetCurrentAvatarIndex() > 7)
                {
                    for (int i = 0; i < currentAnimator.transform.childCount; i++)
                    {
                        if (currentAnimator.transform.GetChild(i).name == "CC_Bottoms" || currentAnimator.transform.GetChild(i).name.Contains("AvatarBottoms_"))
                        {
                            meshes.Add(currentAnimator.transform.GetChild(i));
                        }
                    }
                }
                else
                {
                    meshes.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Bottoms"));
                }
                break;
            case AvatarPersonalisationTargetArea.SHOES:
                if (AvatarController.Instance.GetCurrentAvatarIndex() > 7)
                {
                    for (int i = 0; i < currentAnimator.transform.childCount; i++)
                    {
                        if (currentAnimator.transform.GetChild(i).name == "Trainers_obj")
                        {
                            meshes.Add(currentAnimator.transform.GetChild(i));
                        }
                    }
                }
                else
                {
                    meshes.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Shoes"));
                }
                break;
            case AvatarPersonalisationTargetArea.BODY:
                // Avatar index 1 uses its own body mesh. Models above 7 also swap alpha maps on
                // materials 1 to 4, and every other index uses the skin mesh.
                if (AvatarController.Instance.GetCurrentAvatarIndex() == 1)
                {
                    meshes.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Body"));
                }
                else if (AvatarController.Instance.GetCurrentAvatarIndex() > 7)
                {
                    meshes.Add(currentAnimator.transform.Find("CC_Base_Body"));

                    SkinnedMeshRenderer skinnedMeshRenderer = currentAnimator.transform.Find("CC_Base_Body").GetComponent<SkinnedMeshRenderer>();
                    Texture[] headTextures = IsMaleAvatar(data) ? maleHeadSkinAlphaMaps : femaleHeadSkinAlphaMaps;
                    Texture[] bodyTextures = IsMaleAvatar(data) ? maleBodySkinAlphaMaps : femaleBodySkinAlphaMaps;
                    Texture[] armTextures = IsMaleAvatar(data) ? maleArmSkinAlphaMaps : femaleArmSkinAlphaMaps;
                    Texture[] legTextures = IsMaleAvatar(data) ? maleLegSkinAlphaMaps : femaleLegSkinAlphaMaps;
                    // The head, body and arm maps follow the TOP style and the leg map follows the
                    // BOTTOMS style, each offset by one to step past the neutral entry. Example:
                    // on the male model, TOP style 0 (T-shirt) picks the Tshirt maps at index 1,
                    // and BOTTOMS style 1 (leggings) picks Legging Alpha at index 2.
                    skinnedMeshRenderer.materials[1].mainTexture = headTextures[GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.TOP) + 1];
                    skinnedMeshRenderer.materials[2].mainTexture = bodyTextures[GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.TOP) + 1];
                    skinnedMeshRenderer.materials[3].mainTexture = armTextures[GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.TOP) + 1];
                    skinnedMeshRenderer.materials[4].mainTexture = legTextures[GetStyleWithTargetArea(data, AvatarPersonalisationTargetArea.BOTTOMS) + 1];
                }
                else
                {
                    meshes.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Skin"));
                }
                break;
            default:
                break;
        }

        if (meshes.Count > 0)
        {
            foreach (Transform mesh in meshes)
            {
                // Renderers are enabled as they are coloured, so this also turns back on meshes
                // that ShowAvatar hid while loading.
                mesh.GetComponent<SkinnedMeshRenderer>().enabled = true;

                foreach (Material mat in mesh.GetComponent<SkinnedMeshRenderer>().materials)
                {
                    // The eyelash material is left alone, and for BODY only materials with Skin or
                    // Nail in their name are tinted. On those, _Diffusecolor is used when the
                    // shader has it; otherwise the main colour is used.
                    if (mat.name == "Std_Eyelash_Pbr") continue;
                    if (targetArea == AvatarPersonalisationTargetArea.BODY
                        && !mat.name.Contains("Skin") && !mat.name.Contains("Nail"))
                    {
                        continue;
                    }
                    if (targetArea == AvatarPersonalisationTargetArea.BODY && mat.HasColor("_Diffusecolor"))
                    {
                        // A colour is written only when it differs from the current one.
                        if (mat.GetColor("_Diffusecolor") != new Color(colourValues[0] / 255f, colourValues[1] / 255f, colourValues[2] / 255f))
                        {
                            mat.SetColor("_Diffusecolor", new Color(colourValues[0] / 255f, colourValues[1] / 255f, colourValues[2] / 255f));
                        }
                    }
                    else
                    {
                        if (mat.color != new Color(colourValues[0] / 255f, colourValues[1] / 255f, colourValues[2] / 255f))
                        {
                            mat.color = new Color(colourValues[0] / 255f, colourValues[1] / 255f, colourValues[2] / 255f);
                        }
                    }
                }
            }
        }
    }

    public static void SetupOpacityMaps()
    {
        // Loads the head, body, arm and leg alpha maps through the cache and stores four per part
        // and gender. Each set is the neutral map followed by one per top style in table order
        // (male T-shirt, long sleeves, hoodie; female vest, T-shirt, hoodie); for legs, one per
        // bottoms style (shorts, leggings, joggers). ChangeCurrentAvatarColour reads these arrays
        // when colouring BODY on models above index 7.
        Texture2D maleNeutralSkinAlphaMap = GetSkinAlphaMapTexture("fullHead");
        Texture2D maleTShirtSkinAlphaMap = GetSkinAlphaMapTexture("Tshirt Head Alpha");
        Texture2D maleLongSleeveSkinAlphaMap = GetSkinAlphaMapTexture("Head Long Sleeve Alpha");
        Texture2D maleCardioSkinAlphaMap = GetSkinAlphaMapTexture("fullHead");
        Texture2D femaleNeutralSkinAlphaMap = GetSkinAlphaMapTexture("fullHead");
        Texture2D femaleVestSkinAlphaMap = GetSkinAlphaMapTexture("Head Vest Alpha");
        Texture2D femaleTShirtSkinAlphaMap = GetSkinAlphaMapTexture("Tshirt Head Alpha");
        Texture2D femaleCardioSkinAlphaMap = GetSkinAlphaMapTexture("fullHead");

        Texture2D maleNeutralBodyAlphaMap = GetSkinAlphaMapTexture("fullBody");
        Texture2D maleTShirtSkinBodyAlphaMap = GetSkinAlphaMapTexture("Tshirt Body Alpha");
        Texture2D maleLongSleeveBodyAlphaMap = GetSkinAlphaMapTexture("Long sleeve Body alpha");
        Texture2D maleCardioBodyAlphaMap = GetSkinAlphaMapTexture("Long sleeve Body alpha");
        Texture2D femaleNeutralBodyAlphaMap = GetSkinAlphaMapTexture("fullBody");
        Texture2D femaleVestBodyAlphaMap = GetSkinAlphaMapTexture("Body Vest Alpha");
        Texture2D femaleTShirtBodyAlphaMap = GetSkinAlphaMapTexture("Tshirt Body Alpha");
        Texture2D femaleCardioBodyAlphaMap = GetSkinAlphaMapTexture("Long sleeve Body alpha");

        Texture2D maleNeutralArmAlphaMap = GetSkinAlphaMapTexture("fullBody");
        Texture2D maleTShirtArmAlphaMap = GetSkinAlphaMapTexture("Tshirt arms Alpha");
        Texture2D maleLongSleeveArmAlphaMap = GetSkinAlphaMapTexture("Long sleeve Arms alpha");
        Texture2D maleCardioArmAlphaMap = GetSkinAlphaMapTexture("Long sleeve Arms alpha");
        Texture2D femaleNeutralArmAlphaMap = GetSkinAlphaMapTexture("fullBody");
        Texture2D femaleVestArmAlphaMap = GetSkinAlphaMapTexture("Arms Vest Alpha");
        Texture2D femaleTShirtArmAlphaMap = GetSkinAlphaMapTexture("Tshirt arms Alpha");
        Texture2D femaleCardioArmAlphaMap = GetSkinAlphaMapTexture("Long sleeve Arms alpha");

        Texture2D maleNeutralLegAlphaMap = GetSkinAlphaMapTexture("fullBody");
        Texture2D maleTShirtLegAlphaMap = GetSkinAlphaMapTexture("Legs alpha shorts");
        Texture2D maleLongSleeveLegAlphaMap = GetSkinAlphaMapTexture("Legging Alpha");
        Texture2D maleCardioLegAlphaMap = GetSkinAlphaMapTexture("Legging Alpha");
        Texture2D femaleNeutralLegAlphaMap = GetSkinAlphaMapTexture("fullBody");
        Texture2D femaleVestLegAlphaMap = GetSkinAlphaMapTexture("Legs alpha shorts");
        Texture2D femaleTShirtLegAlphaMap = GetSkinAlphaMapTexture("Legging Alpha");
        Texture2D femaleCardioLegAlphaMap = GetSkinAlphaMapTexture("Legging Alpha");

        maleHeadSkinAlphaMaps = new Texture2D[] { maleNeutralSkinAlphaMap, maleTShirtSkinAlphaMap, maleLongSleeveSkinAlphaMap, maleCardioSkinAlphaMap };
        femaleHeadSkinAlphaMaps = new Texture2D[] { femaleNeutralSkinAlphaMap, femaleVestSkinAlphaMap, femaleTShirtSkinAlphaMap, femaleCardioSkinAlphaMap };
        maleBodySkinAlphaMaps = new Texture2D[] { maleNeutralBodyAlphaMap, maleTShirtSkinBodyAlphaMap, maleLongSleeveBodyAlphaMap, maleCardioBodyAlphaMap };
        femaleBodySkinAlphaMaps = new Texture2D[] { femaleNeutralBodyAlphaMap, femaleVestBodyAlphaMap, femaleTShirtBodyAlphaMap, femaleCardioBodyAlphaMap };
        maleArmSkinAlphaMaps = new Texture2D[] { maleNeutralArmAlphaMap, maleTShirtArmAlphaMap, maleLongSleeveArmAlphaMap, maleCardioArmAlphaMap };
        femaleArmSkinAlphaMaps = new Texture2D[] { femaleNeutralArmAlphaMap, femaleVestArmAlphaMap, femaleTShirtArmAlphaMap, femaleCardioArmAlphaMap };
        maleLegSkinAlphaMaps = new Texture2D[] { maleNeutralLegAlphaMap, maleTShirtLegAlphaMap, maleLongSleeveLegAlphaMap, maleCardioLegAlphaMap };
        femaleLegSkinAlphaMaps = new Texture2D[] { femaleNeutralLegAlphaMap, femaleVestLegAlphaMap, femaleTShirtLegAlphaMap, femaleCardioLegAlphaMap };
    }

    private static Texture2D GetSkinAlphaMapTexture(string id)
    {
        // Returns the cached texture for the name, or loads it from Resources under
        // AvatarPersonalisation and caches it first; the recursive call then takes the cached
        // branch. Resources.Load gives null for a missing asset, and that null is cached too.
        if (loadedSkinAlphaMaps.ContainsKey(id))
            return loadedSkinAlphaMaps[id];
        else
        {
            loadedSkinAlphaMaps.Add(id, Resources.Load<Texture2D>("AvatarPersonalisation/" + id));
            return GetSkinAlphaMapTexture(id);
        }
    }

    private void TogglePopup(Transform popup, bool click = true)
    {
        // click decides whether the button sound plays. Callers that close a popup after already
        // playing a click pass false, so only one sound is heard.
        if (click)
        {
            // Plays button click audio
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        }

        // Flips the popup's current active state, so the same call opens or closes it.
        popup.gameObject.SetActive(!popup.gameObject.activeInHierarchy);
    }

    public void ToggleUndoPopup(bool click = true)
    {
        TogglePopup(undoPopup, click);
    }

    public void ToggleSavePopup(bool click = true)
    {
        TogglePopup(savePopup, click);
    }

    public void SavePopupDismiss()
    {
        // When leaving was requested, dismissing the save popup discards the edits and leaves.
        // Otherwise it just closes the popup.
        if (saveAndQuit)
        {
            Discard();
            return;
        }

        ToggleSavePopup(true);
    }

    #region USER_INTERACTION
    private void RetryGetAppPersonalisationData(Action success)
    {
        // Retry entry for the error popup: it shows the loading popup again and restarts from
        // retry count 0.
        loadingPopup.SetActive(true);
        GetAppPersonalisationDataFailed(0, success);
    }

    #region ACTION_DATA

    private void GetAppPersonalisationDataFailed(int _retryNumber, Action success)
    {
        // Failure callback for the fetch. While the retry number it receives is 3 or less, it
        // requests again, passing that number on. Above 3, it hides the loading popup and shows an
        // error popup whose retry runs RetryGetAppPersonalisationData with the same success
        // callback.
        if (_retryNumber > 3)
        {
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetAppPersonalisationData, success, localCanvas.gameObject);
        }
        else
        {
            StartCoroutine(MCP.GetAppPersonalisationData(success, GetAppPersonalisationDataFailed, _retryNumber));
        }
    }

    private void RetryUpdateAppPersonalisationData(AppPersonalisationData data, Action success)
    {
        // Retry entry for the update error popup: it shows the loading popup and resends the same
        // data from retry count 0.
        loadingPopup.SetActive(true);
        UpdateAppPersonalisationDataFailed(0, data, success);
    }

    private void UpdateAppPersonalisationDataFailed(int _retryNumber, AppPersonalisationData data, Action success)
    {
        // Same retry scheme as the fetch, keeping the data to send and the success callback so a
        // later attempt or manual retry sends the same object.
        if (_retryNumber > 3)
        {
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<AppPersonalisationData, Action>(RetryUpdateAppPersonalisationData, data, success, localCanvas.gameObject);
        }
        else
        {
            StartCoroutine(MCP.UpdateAppPersonalisationData(success, UpdateAppPersonalisationDataFailed, data, _retryNumber));
        }
    }

    #endregion

    private bool UnsavedChangesDetected()
    {
        // Compares a fresh serialisation of the data with the snapshot, so any field difference
        // counts. That includes colourValues, which SetPersonalisationWithUserData and
        // SetColourPalettes recompute from the slider whenever an area is shown.
        return !JsonMapper.ToJson(currentAppPersonalisationData).Equals(savedDataJSON);
    }
    #endregion
}
