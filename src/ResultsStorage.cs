/*
 * A serializable data model for results. A store holds the categories and the selected category
 * and subcategory, each category holds plain and composite subcategories, and each subcategory
 * holds a history of InsightData entries. A category works out its initial, current and best
 * scores and its target band from the last composite subcategory's history, and these values stay
 * at -1 until that has run. A subcategory checks whether one history entry is the best by score or
 * by time, and InsightData can also build random example entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class ResultsStorage
{
    public List<Category> categories;
    public Category selectedCategory;
    public SubCategory selectedSubCategory;

    /// <summary>
    /// Returns the stored list itself, so any change a caller makes to it changes the store.
    /// </summary>
    public List<Category> GetListOfCategories()
    {
        return categories;
    }

    /// <summary>
    /// The selection is a plain reference; nothing checks that the category is in categories.
    /// </summary>
    public void SetActiveCategory(Category catToSet)
    {
        selectedCategory = catToSet;
    }

    public Category GetActiveCategory()
    {
        return selectedCategory;
    }

    public void SetActiveSubCategory(SubCategory subToSet)
    {
        selectedSubCategory = subToSet;
    }

    public SubCategory GetActiveSubCategory()
    {
        return selectedSubCategory;
    }
}

[System.Serializable]
public class Category
{
    public string name;
    public string image;
    public string infoText;
    public int areasImproved;
    public int areasTotal;
    public List<SubCategory> subCategories;
    public List<SelfAssessmentData> saData;
    public List<SubCategory> compositeCategories;

    /// <summary>
    /// Scores, maximum scores and targets start at -1 and keep that value until
    /// CalculateRequiredScoreFromLastCompositeCategory finds composite data.
    /// </summary>
    float initialScore = -1;
    float currentScore = -1;
    float bestScore = -1;

    float initialMaxScore = -1;
    float currentMaxScore = -1;
    float bestMaxScore = -1;

    float lowTarget = -1;
    float highTarget = -1;

    public float GetLowTarget()
    {
        return lowTarget;
    }

    public float GetHighTarget()
    {
        return highTarget;
    }

    public string GetName()
    {
        return name;
    }

    public float GetInitialScore()
    {
        return initialScore;
    }

    public float GetInitialMaxScore()
    {
        return initialMaxScore;
    }

    public float GetCurrentScore()
    {
        return currentScore;
    }

    public float GetCurrentMaxScore()
    {
        return currentMaxScore;
    }

    public float GetBestScore()
    {
        return bestScore;
    }

    public float GetBestMaxScore()
    {
        return bestMaxScore;
    }

    public void CalculateRequiredScoreFromLastCompositeCategory()
    {
        if (compositeCategories != null)
        {
            // Works on a copy of the last composite subcategory's history, so the stored order
            // stays the same.
            List<InsightData> subcategoryList = new List<InsightData>(compositeCategories[compositeCategories.Count - 1].insightHistory);

            if (subcategoryList != null && subcategoryList.Count > 0)
            {
                // Sort by insightNumber read as an integer; text that doesn't parse counts as 0,
                // so "2", "10" and "x" sort as x, 2, 10.
                subcategoryList.Sort((a, b) =>
                {
                    int aInt = 0;
                    int bInt = 0;

                    int.TryParse(a.insightNumber, out aInt);
                    int.TryParse(b.insightNumber, out bInt);

                    return aInt.CompareTo(bInt);
                });

                // The initial values come from the lowest-numbered entry, and the current values
                // and targets come from the highest.
                initialScore = subcategoryList[0].score;
                initialMaxScore = subcategoryList[0].total;

                currentScore = subcategoryList[subcategoryList.Count - 1].score;
                currentMaxScore = subcategoryList[subcategoryList.Count - 1].total;

                lowTarget = subcategoryList[subcategoryList.Count - 1].lowTarget;
                highTarget = subcategoryList[subcategoryList.Count - 1].highTarget;

                // After re-sorting by score, the highest score is last and its total becomes
                // bestMaxScore; scores 30, 80 and 55 give a best of 80.
                subcategoryList.Sort((a, b) =>
                {
                    return a.score.CompareTo(b.score);
                });

                bestScore = subcategoryList[subcategoryList.Count - 1].score;
                bestMaxScore = subcategoryList[subcategoryList.Count - 1].total;
            }
            else
            {
                // With an empty history every value keeps what it held before, which is -1 on the
                // first call.
                Debug.LogError($"No composite data found");
            }

            subcategoryList.Clear();
            subcategoryList = null;
        }
    }

    /// <summary>
    /// Ties count as best; before any calculation both values are -1, so this returns true.
    /// </summary>
    public bool IsCurrentScoreBest()
    {
        return currentScore >= bestScore;
    }
}

[System.Serializable]
public class SubCategory
{
    public string name;
    public string graphName;
    public string infoText;
    
    public List<InsightData> insightHistory;

    /// <summary>
    /// The index must lie within insightHistory. A dataType of 0 compares scores, 1 compares times,
    /// and any other value returns false. With isHigherBetter at 0 the entry has to be at or below
    /// the lowest value, otherwise at or above the highest; ties count as best, so scores 30, 50
    /// and 50 with higher better give true for either 50.
    /// </summary>
    public bool IsInsightBest(int insightHistoryIndex)
    {
        InsightData localInsight = insightHistory[insightHistoryIndex];
        // Sorting a copy leaves the stored history order unchanged.
        List<InsightData> localInsightHistory = new List<InsightData>(insightHistory);

        // Score and time 
        bool found = false;

        // Local vars
        int dataType = localInsight.dataType;
        int higherBetter = localInsight.isHigherBetter;

        if (dataType == 0)//SCORE
        {
            // Sort our data list
            localInsightHistory.Sort((a, b) =>
            {
                return a.score.CompareTo(b.score);
            });

            if (higherBetter == 0)
            {
                found = (localInsight.score <= localInsightHistory[0].score);
            }
            else
            {
                found = (localInsight.score >= localInsightHistory[localInsightHistory.Count - 1].score);
            }
        }
        else if (dataType == 1)//TIME
        {
            // Sort our data list
            localInsightHistory.Sort((a, b) =>
            {
                return a.time.CompareTo(b.time);
            });

            if (higherBetter == 0)
            {
                found = (localInsight.time <= localInsightHistory[0].time);
            }
            else
            {
                found = (localInsight.time >= localInsightHistory[localInsightHistory.Count - 1].time);
            }
        }

        localInsightHistory.Clear();
        localInsightHistory = null;

        return found;
    }

    public string GetName()
    {
        return name;
    }

    public string GetGraphName()
    {
        return graphName;
    }

    public string GetInfo()
    {
        return infoText;
    }
}

[System.Serializable]
public class InsightData
{
    public string insightNumber;
    public string insightStartDate;
    public string insightEndDate;
    public int commitmentDays;
    public string device;
    public string input;

    public float score; // eg 100/200
    public float total;

    public float time; // Time in seconds
    public float percentile; // If applicable

    public float lowTarget; // If applicable
    public float highTarget; // If applicable

    /// <summary>
    /// IsInsightBest reads dataType as score (0) or time (1) and isHigherBetter 0 as lower is
    /// better.
    /// </summary>
    public int dataType;
    public int isHigherBetter;

    public string secondaryText;
    public string externalLink;

    public bool isDynamicTotal;

    /// <summary>
    /// Fills only the listed fields: the number is stored as text, timeToSet goes into
    /// insightEndDate and the commitment value into commitmentDays, while the start date, time,
    /// dataType and targets keep whatever they held.
    /// </summary>
    public void SetInsightData(int insightNumber, string timeToSet, int percentageCommitmentToSet,
                          string deviceToSet, string inputToSet,
                          float correctAnswersToSet, float totalAnswersToSet,
                          int isHigherBetterLocal, bool isDynamicTotalLocal)
    {
        this.insightNumber = insightNumber.ToString();
        this.insightEndDate = timeToSet;
        this.commitmentDays = percentageCommitmentToSet;
        this.device = deviceToSet; // Laptop|PC|Tablet
        this.input = inputToSet; // Mouse|TouchPad|Touch Screen
        this.isHigherBetter = isHigherBetterLocal; 
        this.total = totalAnswersToSet;
        this.score = correctAnswersToSet;
        this.isDynamicTotal = isDynamicTotalLocal;
    }

    /// <summary>
    /// Builds 3 to 99 random entries, because the integer Range excludes its upper bound. Each
    /// entry runs from now minus MCP.Constants.insightBoundary days to now, in UTC, written in the
    /// current culture's default date text.
    /// </summary>
    public static List<InsightData> GenerateExampleData()
    {
        string[] devices = { "PC", "Laptop", "Tablet" };
        string[] inputs = { "Mouse", "TouchPad", "Touch Screen" };

        List<InsightData> generatedData = new List<InsightData>();
        var randomMax = UnityEngine.Random.Range(3, 100);
        for (int dataSize = 0; dataSize < randomMax; dataSize++)
        {
            InsightData insightData = new InsightData();
            insightData.insightStartDate = System.DateTime.UtcNow.AddDays(-MCP.Constants.insightBoundary).ToString();
            insightData.insightEndDate = System.DateTime.UtcNow.ToString();
            insightData.commitmentDays = UnityEngine.Random.Range(0, 60);
            insightData.device = devices[UnityEngine.Random.Range(0, devices.Length)];
            insightData.input = inputs[UnityEngine.Random.Range(0, inputs.Length)];

            insightData.isHigherBetter = UnityEngine.Random.Range(0, 2);
            // About half the entries get a score and the rest a time between 0 and 1; the float
            // Range from score to 1000 keeps total at or above score.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                // Score
                insightData.score = UnityEngine.Random.Range(0, 1000);
                insightData.total = UnityEngine.Random.Range(insightData.score, 1000);
            }
            else
            {
                // Time
                insightData.time = UnityEngine.Random.Range(0, 1.0f);
            }

            generatedData.Add(insightData);
        }

        return generatedData;
    }
}

public class SelfAssessmentData
{
    public int insightNumber;
    public List<SelfAssessment.AssessmentData> assessmentData;
}
