/*
 * Reports a fixed INACTIVE tester status, so Is returns true only when asked about INACTIVE.
 */
using UnityEngine;



public enum EExerciseTesterStatus
{
    INACTIVE
}

public class ExerciseTesterStatus
{
    public static EExerciseTesterStatus Get()
    {
        return EExerciseTesterStatus.INACTIVE;
    }

    public static bool Is(EExerciseTesterStatus eExerciseTesterValue)
    {
        return (Get() == eExerciseTesterValue);
    }
}
