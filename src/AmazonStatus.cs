/*
 * Reports a fixed INACTIVE status, so Is returns true only for INACTIVE.
 */
using UnityEngine;



public enum EAmazonStatus
{
    INACTIVE
}

public class AmazonStatus
{
    public static EAmazonStatus Get()
    {
        return EAmazonStatus.INACTIVE;
    }

    public static bool Is(EAmazonStatus eAmazonValue)
    {
        return (Get() == eAmazonValue);
    }
}
