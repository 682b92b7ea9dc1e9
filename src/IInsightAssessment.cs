using System;

/// <summary>
/// An assessment scene's main script, as InsightManager drives it from its practice and main
/// screens.
/// </summary>
public interface IInsightAssessment
{
    void NextState();

    void GenerateFakeData();

    void RetryPostInsightData(int assessmentNumber, string json, Action success);
}
