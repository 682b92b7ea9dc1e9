/*
 * Holds two static root-height correction values, one named for the new avatar. It overrides no
 * state callbacks.
 */
using UnityEngine;

public class BeanBagRootHeightCorrectorSetter : StateMachineBehaviour
{
    public static float rootHeightCorrectorValue = 1.0320f;
    public static float rootHeightCorrectorValueNewAvatar = 1.013629f;
}
