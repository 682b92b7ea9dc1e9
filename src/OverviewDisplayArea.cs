/*
 * Builds a results list of title rows and score bars under this object, instantiating prefabs as
 * children. Titles are added first and named by their index. Each bar is then slotted directly
 * after its title, or after the last bar already placed in that section, using a dictionary keyed
 * by title index. Every frame the grid cell height is resized to fit the children, capped at 50.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OverviewDisplayArea : MonoBehaviour {
    public Transform resultsTitlePrefab;
    public Transform resultsBarPrefab;

    private const float MAX_BAR_HEIGHT = 50f;
    /// <summary>
    /// Maps a title index to the bars placed under that title, in insertion order; the last entry
    /// is the anchor for the next bar of that section.
    /// </summary>
    private Dictionary<int, List<Transform>> titleSections;

    void Start() {
        titleSections = new Dictionary<int, List<Transform>>();
    }

    void Update() {
        // Cell height is the panel height divided by one fewer than the child count, clamped to
        // 0..50: a 300-high panel with 11 children gives 30, while 400 with 5 children gives 100,
        // which is capped to 50.
        GetComponent<GridLayoutGroup>().cellSize = new Vector2(GetComponent<RectTransform>().rect.width, Mathf.Clamp(
            GetComponent<RectTransform>().rect.height / (transform.childCount - 1), 0, MAX_BAR_HEIGHT));
    }

    public void ClearTitleSections() {
        // Only forgets the section bookkeeping and destroys no children, so callers remove old
        // bars themselves before rebuilding.
        titleSections.Clear();
    }

    public void AddResultsTitle(string title, int titleIndex) {
        Transform newResultsTitle = Instantiate(resultsTitlePrefab);
        // The name "Title" plus the index is how AddResultsBar later locates this title with
        // transform.Find.
        newResultsTitle.name = "Title" + titleIndex.ToString();
        newResultsTitle.SetParent(transform);

        newResultsTitle.localPosition = Vector3.zero;
        newResultsTitle.localRotation = Quaternion.identity;
        newResultsTitle.localScale = Vector3.one;

        newResultsTitle.Find("TitleArea").Find("TitleText").GetComponent<TextMeshProUGUI>().text = title;
    }

    public Transform AddResultsBar(string barTitle, int titleIndex, int maxTitleIndex, float initialValue, float latestValue, float bestValue,
        float lowTarget, float highTarget, bool targetExceeded) {
        Transform newResultsBar = Instantiate(resultsBarPrefab);
        newResultsBar.name = "ResultsBar~" + barTitle;
        newResultsBar.SetParent(transform);

        if (!titleSections.ContainsKey(titleIndex)) {
            // The first bar of a section goes right after its title, so AddResultsTitle must
            // already have run for this index, or Find returns null here.
            int titleSiblingIndex = transform.Find("Title" + titleIndex.ToString()).GetSiblingIndex();
            newResultsBar.SetSiblingIndex(titleSiblingIndex + 1);

            titleSections.Add(titleIndex, new List<Transform>() { newResultsBar });
        } else {
            // Later bars go after the section's current last bar, so bars keep the order in which
            // they were added.
            newResultsBar.SetSiblingIndex(titleSections[titleIndex][titleSections[titleIndex].Count - 1].GetSiblingIndex() + 1);
            titleSections[titleIndex].Add(newResultsBar);
        }

        newResultsBar.localPosition = Vector3.zero;
        newResultsBar.localRotation = Quaternion.identity;
        newResultsBar.localScale = Vector3.one;

        // Get the newResultsBar component....
        ResultsBar newResultsBarComponent = newResultsBar.GetComponent<ResultsBar>();

        // Set the bar (100%)
        newResultsBarComponent.SetBar(ResultsBar.ResultsBarType.BACKING, 100.0f);

        // If this is Simplified Insight, hide the target begin/end lines and the 'star'
        if (!MCP.userInfo.simplifiedInsightRequired) {
            newResultsBarComponent.SetTarget(lowTarget, highTarget);
            newResultsBarComponent.SetTargetStarOn(targetExceeded);
        } else {
            newResultsBarComponent.TurnOffTargetBarAreas();
        }

        // Set the initial, latest, and best bar
        newResultsBarComponent.SetBar(ResultsBar.ResultsBarType.INITIAL, initialValue);
        newResultsBarComponent.SetBar(ResultsBar.ResultsBarType.LATEST, latestValue);
        newResultsBarComponent.SetBar(ResultsBar.ResultsBarType.BEST, bestValue);

        // Set the bar title
        newResultsBarComponent.resultsBarTitle.text = barTitle;

        // Callers read the ResultsBar component from this Transform.
        return newResultsBar;
    }
}
