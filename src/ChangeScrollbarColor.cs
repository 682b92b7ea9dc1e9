/*
 * Recolours a scrollbar for the current build. At Start it takes the first mapper entry whose
 * build ID matches, applies its normal colour to an Image and a full colour block to a Scrollbar,
 * and falls back to components on this object for either one that is unassigned. Each colour comes
 * from a colour type whose alpha is replaced by the entry's own alpha.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable so that arrays of these entries can be edited in the Inspector; the constructor
/// builds one in code, with opaque alphas by default.
/// </summary>
[System.Serializable]
public class ScrollbarColorTypeMapper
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


	public ScrollbarColorTypeMapper(EBuildID eBuildID, 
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

public class ChangeScrollbarColor : MonoBehaviour {
	public Image m_ImageToSwap;
	public Scrollbar m_ScrollbarToSwap;
	public ScrollbarColorTypeMapper[] m_asMapper;
	
	// Use this for initialization
	void Start () {
		if (null == m_ImageToSwap) {
			m_ImageToSwap = GetComponent<Image>();
		}
		
		if (null == m_ScrollbarToSwap) {
			m_ScrollbarToSwap = GetComponent<Scrollbar>();
		}

		// An empty m_asMapper, or one with no entry for the current build, leaves both components
		// unchanged.
		for (int i = 0; i < m_asMapper.Length; ++i) {
			if (BuildID.Is(m_asMapper[i]._BuildID)) {
				if (null != m_ImageToSwap) {
					float fNormalAlpha = m_asMapper[i]._normalAlpha;

					// The colour is built at alpha 1 and then its alpha is replaced, so only the
					// entry's alpha counts; for example, _normalAlpha 0.5 gives a half-transparent
					// normal colour.
					Color cNormalColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._NormalColorType, 1.0f);
					cNormalColor.a = fNormalAlpha;

					m_ImageToSwap.color = cNormalColor;
				}
				
				if (null != m_ScrollbarToSwap) {				
					float fNormalAlpha = m_asMapper[i]._normalAlpha;
					float fHighlightedAlpha = m_asMapper[i]._highlightedAlpha;
					float fSelectedAlpha = m_asMapper[i]._selectedAlpha;
					float fDisabledAlpha = m_asMapper[i]._disabledAlpha;

					Color cNormalColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._NormalColorType, 1.0f);
					cNormalColor.a = fNormalAlpha;

					Color cHighlightedColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._HighlightedColorType, 1.0f);
					cHighlightedColor.a = fHighlightedAlpha;

					Color cSelectedColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._SelectedColorType, 1.0f);
					cSelectedColor.a = fSelectedAlpha;

					Color cDisabledColor = SolriVioUtility.SetColorFromColorType(m_asMapper[i]._DisabledColorType, 1.0f);
					cDisabledColor.a =  fDisabledAlpha;
					
					// Pressed and selected both use the selected colour, the multiplier of 1
					// leaves the tints unscaled, and changes between states fade over 0.1 seconds.
					ColorBlock cScrollbarColorBlock = new ColorBlock()
					{
						colorMultiplier = 1.0f,
						fadeDuration = 0.1f,
						normalColor = cNormalColor,
						highlightedColor = cHighlightedColor,
						pressedColor = cSelectedColor,
						selectedColor = cSelectedColor,
						disabledColor = cDisabledColor,
					};
					
					m_ScrollbarToSwap.colors = cScrollbarColorBlock;
				}
				// The search stops at the first match even if neither component was found.
				break;
			}
		}
	}

	void OnEnabled() {
		Start();
	}
}
