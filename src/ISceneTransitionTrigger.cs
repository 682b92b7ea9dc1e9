/// <summary>
/// A script that SceneTransitionManager calls when its scene becomes the active one.
/// </summary>
public interface ISceneTransitionTrigger
{
    void DoBeforeEnterSceneTransition();

    void DoAfterEnterSceneTransition();
}
