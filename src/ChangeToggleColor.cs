/*
 * Recolours a Toggle for the current build. At Start, the first mapper entry whose build ID
 * matches is turned into a ColorBlock of normal, highlighted, pressed/selected and disabled
 * colours. That block is assigned to the Toggle, which defaults to one on this object when
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable so that a mapper array can be edited in the Inspector; each entry pairs a build ID
/// with four colour types and their alphas, all opaque by default.
/// </summary>
[System.Serializable]
public class ToggleColorTypeMapper
{
	public EBuildID _BuildID;

	public ColourBank.ColourType _NormalColorType;
	public ColourBank.ColourType _HighlightedColorType;
	public ColourBank.ColourType _SelectedColorType;
	public ColourBank.ColourType _DisabledColorType;

	public float _normalAlpha = 1.0f;
	public float _highlightedAlpha = 1.0f;
	public float _selectedAlpha = 1.0f;
	public float _disabledAlpha = 1.0f;


	public ToggleColorTypeMapper(EBuildID eBuildID, 
	                          ColourBank.ColourType cNormalColorType, ColourBank.ColourType cHighlightedColorType, 
	                          ColourBank.ColourType cSelectedColorType, ColourBank.ColourType cDisabledColorType,
	                          float fNormalAlpha = 1.0f, float fHighlightedAlpha = 1.0f,
	                          float fSelectedAlpha = 1.0f, float fDisabledAlpha = 1.0f)
	{
		_BuildID = eBuildID;
		
		_NormalColorType = cNormalColorType;
		_HighlightedColorType = cHighlightedColorType;
		_SelectedColorType = cSelectedColorType;
		_DisabledColorType = cDisabledColorType;
		
		_normalAlpha = fNormalAlpha;
		_highlightedAlpha = fHighlightedAlpha;
		_selectedAlpha = fSelectedAlpha;
		_disabledAlpha = fDisabledAlpha;
	}
}

public class ChangeToggleColor : MonoBehaviour {
	public Toggle m_ToggleToSwap;
	public ToggleColorTypeMapper[] m_asMapper;
	
	// Use this for initialization
	void Start () {
		if (null == m_ToggleToSwap) {
			m_ToggleToSwap = GetComponent<Toggle>();
		}

		for (int i = 0; i < m_asMapper.Length; ++i) {
			if (BuildID.Is(m_asMapper[i]._BuildID)) {
				// With no Toggle found, the matching entry still ends the search but nothing is
				// changed.
				if (null != m_ToggleToSwap) {				
					float fNormalAlpha = m_asMapper[i]._normalAlpha;
					float fHighlightedAlpha = m_asMapper[i]._highlightedAlpha;
					float fSelectedAlpha = m_asMapper[i]._selectedAlpha;
					float fDisabledAlpha = m_asMapper[i]._disabledAlpha;

					// Built at alpha 1 and then overwritten, so only the entry's alpha applies;
					// for example, _disabledAlpha 0.25 gives a quarter-opaque disabled tint.
					Color cNormalColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._NormalColorType, 1.0f);
					cNormalColor.a = fNormalAlpha;

					Color cHighlightedColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._HighlightedColorType, 1.0f);
					cHighlightedColor.a = fHighlightedAlpha;

					Color cSelectedColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._SelectedColorType, 1.0f);
					cSelectedColor.a = fSelectedAlpha;

					Color cDisabledColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._DisabledColorType, 1.0f);
					cDisabledColor.a =  fDisabledAlpha;
					
					// Pressed reuses the selected colour, the multiplier of 1 leaves the colours
					// unscaled, and changes between states fade over 0.1 seconds.
					ColorBlock cToggleColorBlock = new ColorBlock()
					{
						colorMultiplier = 1.0f,
						fadeDuration = 0.1f,
						normalColor = cNormalColor,
						highlightedColor = cHighlightedColor,
						pressedColor = cSelectedColor,
						selectedColor = cSelectedColor,
						disabledColor = cDisabledColor,
					};
					
					m_ToggleToSwap.colors = cToggleColorBlock;
				}
				break;
			}
		}
	}

	void OnEnabled() {
		Start();
	}
}
