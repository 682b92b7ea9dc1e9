/*
 * Turns the inspector list of colour elements into a table of colour types indexed by cycle, then
 * build layer, and hands it to the shared PolyColourManager instance. A first pass adds a default
 * structure for every cycle up to the largest one. A second pass writes each element's primary,
 * secondary and tertiary types into the slot for its build. Bad entries are caught and logged per
 * element, so the remaining elements are still applied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class PolyColourController : MonoBehaviour
{
	[System.Serializable]
	public class ColourElement
	{
		public EBuildID buildID;
		public ColourBank.ColourType primaryType;
		public ColourBank.ColourType secondaryType;
		public ColourBank.ColourType tertiaryType;
		public int cycle;
	}

	public List<ColourElement> colourSelection;

	/// <summary>
	/// colourCycle[cycle - 1] holds three arrays in the order primary, secondary, tertiary, each
	/// with five build-layer slots.
	/// </summary>
	private List<List<ColourBank.ColourType[]>> colourCycle;
	/// <summary>
	/// Scratch field shared by Awake and GetDefaultStructure; each call to GetDefaultStructure
	/// overwrites it.
	/// </summary>
	private ColourBank.ColourType[] tempTypeList;

	private void Awake()
	{
		colourCycle = new List<List<ColourBank.ColourType[]>>();

		//Here we handle the creation of the cycles
		for (int i = 0; i < colourSelection.Count; i++)
		{
			try
			{
				// Makes sure colourCycle has an entry at index cycle - 1. It adds exactly the
				// missing entries: with cycle 3 and 0 entries it adds 3.
				if (colourSelection[i].cycle > colourCycle.Count)
				{
					int missing = colourSelection[i].cycle - colourCycle.Count;
					for (int j = 0; j < missing; j++)
					{
						colourCycle.Add(GetDefaultStructure());
					}
				}
			}
			catch (System.Exception ex)
			{
				if (colourSelection[i].cycle <= 0)
				{
					Debug.LogError("Cycle has to be bigger than 0, CYCLE NUMBER: " + colourSelection[i].cycle + "\nERROR MESSAGE: " + ex.Message);
				}
				else
				{
					Debug.LogError("An error has occured setting the colour\nERROR MESSAGE: " + ex.Message);
				}
			}
		}

		//Here we set the ColourTypes into the correct cycle.
		for (int i = 0; i < colourSelection.Count; i++)
		{
			try
			{
				int buildLayer;
				// Build layers are 1 for ZP60, 2 for UNIVERSAL, 3 for ZP30Y, 4 for ZP30J and 0 for
				// any other build.
				switch (colourSelection[i].buildID)
				{
					case EBuildID.ZP60:
						buildLayer = 1;
						break;
					case EBuildID.UNIVERSAL:
						buildLayer = 2;
						break;
					case EBuildID.ZP30Y:
						buildLayer = 3;
						break;
					case EBuildID.ZP30J:
						buildLayer = 4;
						break;
					default:
						buildLayer = 0;
						break;
				}

				// A cycle of 0 or less gives a negative index here; the exception is caught below
				// and the element is skipped.
				List<ColourBank.ColourType[]> tempList = colourCycle[colourSelection[i].cycle - 1];

				tempTypeList = tempList[0];
				// For an element with cycle 2 and buildID ZP30Y, the primary type lands in
				// colourCycle[1][0][3]. A later element with the same cycle and build overwrites
				// it.
				tempTypeList[buildLayer] = colourSelection[i].primaryType;
				tempList[0] = tempTypeList;

				tempTypeList = tempList[1];
				tempTypeList[buildLayer] = colourSelection[i].secondaryType;
				tempList[1] = tempTypeList;

				tempTypeList = tempList[2];
				tempTypeList[buildLayer] = colourSelection[i].tertiaryType;
				tempList[2] = tempTypeList;
			}
			catch (System.Exception ex)
			{
				//Note: in this case cycle has at least to be 1
				if (colourSelection[i].cycle <= 0)
				{
					Debug.LogError("Cycle has to be bigger than 0, CYCLE NUMBER: " + colourSelection[i].cycle + "\nERROR MESSAGE: " + ex.Message);
				}
				else
				{
					Debug.LogError("An error has occured setting the colour\nERROR MESSAGE: " + ex.Message);
				}
			}
		}

		// The manager keeps this list as its source for GetColourFromMixer.
		PolyColourManager.GetInstance().SetupPolyColourManager(colourCycle);
	}

	private List<ColourBank.ColourType[]> GetDefaultStructure()
	{
		List<ColourBank.ColourType[]> temp = new List<ColourBank.ColourType[]>();

		// New arrays are made on every call, so cycles never share an array; slots left as Error
		// read as invalid to PolyColourManager.IsColourValid.
		tempTypeList = new ColourBank.ColourType[] { ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error };
		temp.Add(tempTypeList); //primary
		tempTypeList = new ColourBank.ColourType[] { ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error };
		temp.Add(tempTypeList); //secondary
		tempTypeList = new ColourBank.ColourType[] { ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error, ColourBank.ColourType.Error };
		temp.Add(tempTypeList); //tertiary

		return temp;
	}
}
