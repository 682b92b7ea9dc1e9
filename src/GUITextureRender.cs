using UnityEngine;

/// <summary>
/// Shows `day` as three digits by shifting each digit plane's texture to one cell of a 4x4 numeral
/// atlas, each cell 0.25 wide and high.
/// </summary>
public class GUITextureRender : MonoBehaviour
{
    public GameObject firstDigit;
    public GameObject secondDigit;
    public GameObject thirdDigit;

    public int day;

    /// <summary>
    /// Re-applied every frame, so assigning `day` from elsewhere is enough to update the display.
    /// </summary>
    private void Update()
    {
        SetDay(day);
    }

    void SetDay(int _day)
    {
        day = _day;

        string dayString = day.ToString();

        // Left-pads to three characters, e.g. 7 becomes "007" and 42 becomes "042".
        if (dayString.Length == 2)
        {
            dayString = "0" + dayString;
        }
        else if (dayString.Length == 1)
        {
            dayString = "00" + dayString;
        }

        char[] dayDigit = dayString.ToCharArray();

        //int types to determine the correct material of the attatched numeral plane

        int hundreds = 0;
        int tens = 0;
        int ones = 0;

        //parse function determines the integer value of the string

        int.TryParse(dayDigit[0].ToString(), out hundreds);
        int.TryParse(dayDigit[1].ToString(), out tens);
        int.TryParse(dayDigit[2].ToString(), out ones);

        //These ints define the x and y offset of the required quadrant
        //X depend on the remainder of the digits devided by 4
        //if its a zero starting from the left, then there is no remainder and the digit becomes 0, resulting in no offeset
        //these ints will then be multiplied by 0.25 to set the correct regional offset for the uv mapping, seing the numeral

        int xOffset = hundreds % 4;

        //Y depends on which of the source rows the digit falls in, counted from the top row down from 3

        int yOffset = 3 - hundreds / 4;

        //Set the first digit material offset acording to the two ints
        firstDigit.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.25f * xOffset, 0.25f * yOffset);

        //repeat ad nouseum

        xOffset = tens % 4;
        // Example: digit 6 gives x = 6 % 4 = 2 and y = 3 - 6 / 4 = 2, an offset of (0.5, 0.5). The
        // top atlas row sits at y 0.75 because UV y grows upward.
        yOffset = 3 - tens / 4;
        // Renderer.material returns this renderer's own material instance, so each digit plane
        // keeps its own offset.
        secondDigit.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.25f * xOffset, 0.25f * yOffset);

        xOffset = ones % 4;
        yOffset = 3 - ones / 4;
        thirdDigit.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.25f * xOffset, 0.25f * yOffset);
    }
}
