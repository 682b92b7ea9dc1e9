/*
 * Fills the attached Text, or failing that the TextMeshProUGUI, with the string MCP.Text returns
 * for stringID, both on enable and on Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StringLocalizer : MonoBehaviour 
{
	public string stringID = "-";

	private Text text;
	private TextMeshProUGUI textMP;

	void Start () 
	{
		if(!SolriVioUtility.isInit)
        {
			StartCoroutine(SolriVioUtility.Init());
			SolriVioUtility.isInit = true;
		}

		Localize();
	}

	void Awake()
    {
		// The "-" default disables the component, so neither OnEnable nor Start runs for it.
		if(stringID == "-")
        {
			enabled = false;
        }
    }

    private void OnEnable()
    {
		Localize();
	}

    private void Localize()
	{
		text = this.gameObject.GetComponent<Text>();

		textMP = this.gameObject.GetComponent<TextMeshProUGUI>();

		if(this.text != null) 
		{
			this.text.text = MCP.Text(stringID);
		}
		else if(this.textMP != null)
		{
			this.textMP.text = MCP.Text(stringID);
		}
		else
		{
			Debug.LogWarning("No Text Object To Localize: " + this.gameObject.transform.parent.name + "/" + this.name);
		}
	}
}
