using System.Collections.Generic;
using UnityEngine;

public class PolyColourManager
{
	private static PolyColourManager localInstance;
	private List<List<ColourBank.ColourType[]>> colourCycle;

	public static PolyColourManager GetInstance()
	{
		if (localInstance == null)
		{
			localInstance = new PolyColourManager();
		}
		return localInstance;
	}

	public void SetupPolyColourManager(List<List<ColourBank.ColourType[]>> currentColourCycle)
	{
		colourCycle = currentColourCycle;
	}

	public List<ColourBank.ColourType[]> GetColourFromMixer(int cycleNumber, bool negative = false)
	{
		int size = colourCycle.Count;
		// Uses size as the modulus, so every cycle can be picked. With 5 entries, cycle 7
		// gives 7 % 5 = 2. A negative cycleNumber
		// gives a negative index.
		int count = cycleNumber % size;
		// Copies the list but not the arrays inside it, so the arrays are shared with the stored
		// cycle.
		List<ColourBank.ColourType[]> tempResult = new List<ColourBank.ColourType[]>(colourCycle[count]);

		// In negative mode, the first slot keeps the primary array, the second slot takes the tertiary
		// array and the third slot takes the secondary array.
		if (negative)
		{
			ColourBank.ColourType[] temp = tempResult[1];
			ColourBank.ColourType[] replace = tempResult[2];
			tempResult[0] = colourCycle[count][0];
			tempResult[1] = replace;
			tempResult[2] = temp;
		}

		return tempResult;
	}

	public bool IsColourValid(ColourBank.ColourType colourToCheck)
	{
		if (colourToCheck == ColourBank.ColourType.Error)
		{
			return false;
		}
		return true;
	}

	public ColourBank.ColourType[] MergeColorTypeArrays(ColourBank.ColourType[] originalArray, ColourBank.ColourType[] arrayToMerge)
	{
		// The result has the length of arrayToMerge. Error slots fall back to the original, and
		// slots beyond the original's length keep the enum's default value.
		ColourBank.ColourType[] Result = new ColourBank.ColourType[arrayToMerge.Length];

		for (int i = 0; i < Result.Length; i++)
		{
			if (i < originalArray.Length)
			{
				if (arrayToMerge[i] == ColourBank.ColourType.Error)
				{
					Result[i] = originalArray[i];
				}
				else
				{
					Result[i] = arrayToMerge[i];
				}
			}
		}

		return Result;
	}
}
