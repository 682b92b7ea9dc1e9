/// <summary>
/// An assessment's demo on the instructions screen, paged by InsightManager.
/// </summary>
public interface IDemoInsightAssessment
{
    void NextScreen();

    void PrevScreen();
}
