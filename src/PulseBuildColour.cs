/*
 * Serializable pairing of a build ID with a ColourBank colour type.
 */
using UnityEngine;

[System.Serializable]
public class PulseBuildColour
{
    public EBuildID buildID;
    public ColourBank.ColourType buildColour;
}
