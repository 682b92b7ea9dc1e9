/*
 * Drives one badge tile on a profile screen and its detail popup. SetProfileScreenRef must come
 * first, because setup and the popup both call into that screen. SetBadgeImageTypeAndID puts a
 * half-transparent greyscale material on the tile's own Image and a full-colour one on its
 * BadgeDisplay child. OpenBadgePopupProcess later shows whichever material fits the player's
 * ownership in the shared popup.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

//徽章
public class Badge : MonoBehaviour
{
	public int id;
	public string type;

	private Profile_Screen rewardsScreen;

	/// <summary>
	/// Shared by every badge and looked up once, on the first Awake that finds them unset.
	/// </summary>
	private static Shader greyscaleShader;
	private static Shader normalShader;

	private void Awake()
	{
		if(greyscaleShader == null)
		{
			greyscaleShader = Shader.Find("Unlit/Transparent/GreyscaleAlphaWithMasking");
		}
		if(normalShader == null)
		{
			normalShader = Shader.Find("Unlit/Transparent/AlphaWithMasking");
		}
	}

	public void SetProfileScreenRef(Profile_Screen rewardsScreenRef)
	{
		this.rewardsScreen = rewardsScreenRef;
	}

	public void SetBadgeImageTypeAndID(int badgeID, string badgeType, Texture2D badgeTexture, bool gotBadge, bool viewedBadge)
	{
		id = badgeID;
		type = badgeType;

		Material greyscaleBadgeMaterial = new Material(greyscaleShader);

		// Unearned level badges show the screen's mystery texture in grey instead of their real
		// image.
		if(!gotBadge && badgeType == "level")
		{
			greyscaleBadgeMaterial.mainTexture = rewardsScreen.GetMysteryBadgeTexture();
		}
		else
		{
			greyscaleBadgeMaterial.mainTexture = badgeTexture;
		}

		greyscaleBadgeMaterial.SetFloat("_Alpha", 0.5f);
		this.gameObject.GetComponent<Image>().material = greyscaleBadgeMaterial;

		Material normalBadgeMaterial = new Material(normalShader)
		{
			mainTexture = badgeTexture
		};

		var badgeDisplay = transform.Find("BadgeDisplay");
		badgeDisplay.GetComponent<Image>().material = normalBadgeMaterial;

		// Newly earned, unseen badges are handed to the screen to animate; earned, seen ones just
		// get full scale on BadgeDisplay; unearned ones keep BadgeDisplay's existing scale.
		if(gotBadge && !viewedBadge)
		{
			rewardsScreen.AnimateBadgeProcess(badgeDisplay.gameObject);
		}
		else if(gotBadge && viewedBadge)
		{
			badgeDisplay.localScale = Vector3.one;
		}
	}

	public void OpenBadgePopupProcess()
	{
		// Owned badges show the colour material and the others show the greyscale one.
		if(rewardsScreen.HasBadge(id))
		{
			OpenBadgePopup(id, transform.Find("BadgeDisplay").GetComponent<Image>().material);
		}
		else
		{
			OpenBadgePopup(id, transform.GetComponent<Image>().material);
		}
	}

	private void OpenBadgePopup(int badgeID, Material badgeMaterial)
	{
		MCP.BadgeProcessingData badgeProcessingInfo = rewardsScreen.FindBadgeProcessByID(MCP.badgeProcessingData, badgeID);
		// Nothing opens when no processing entry matches badgeID.
		if(badgeProcessingInfo != null)
		{
			if(rewardsScreen != null)
			{
				SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

				Transform popup = rewardsScreen.badgePopup.transform.Find("Background");
				
				TextMeshProUGUI titleComponent = popup.Find("Title").GetComponent<TextMeshProUGUI>();
				titleComponent.text = MCP.Text(badgeProcessingInfo.title_id).ToUpper();

				Image badgeImage = popup.Find("Badge").GetComponent<Image>();
				badgeImage.material = badgeMaterial;
				
				TextMeshProUGUI descriptionComponent = popup.Find("BadgeDescription").GetComponent<TextMeshProUGUI>();
				string description = MCP.Text(badgeProcessingInfo.description_id);
				description = TMPLinksManager.SearchAndProcessLinks(description);
				// Turns literal backslash-n and backslash-r sequences in the localised text into
				// real line breaks.
				description = description.Replace("\\n", "\n");
				description = description.Replace("\\r", "\r");
				descriptionComponent.text = description;

				rewardsScreen.badgePopup.SetActive(true);
			}
		}
	}
}
