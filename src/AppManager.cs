/// <summary>
/// The insight's screens, as InsightManager.currentScreenIndex numbers them.
/// </summary>
public class AppManager
{
    public enum Screens
    {
        DEMO_READING_ASSESSMENT = 3
    }
}
