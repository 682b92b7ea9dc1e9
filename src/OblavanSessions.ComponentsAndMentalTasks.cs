using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;
using UnityEngine.Networking;

public partial class OblavanSessions : MonoBehaviour
{
  #region NEW ACTIVITY V2 FUNCTIONS
  /// <summary>
  /// Handles the processing of all exercise-related components in the componentsData string.
  /// </summary>
  /// <param name="componentsData">A string containing all the components for the current group of instructions and repetitions.</param>
  private void ProcessComponents(string componentsData)
  {
    // Order matters: main, then override, then additive. Each pass writes its animator parameters,
    // and any slot that has no token in this group is reset to 0.
    ProcessExerciseMainComponents(componentsData);
    ProcessOverrideComponents(componentsData);
    ProcessAdditiveComponents(componentsData);
  }

  /// <summary>
  /// This function processes exercise components by extracting their IDs from the provided string and setting them in the animator.
  /// </summary>
  /// <param name="componentsData">The string containing component data.</param>
  private void ProcessExerciseMainComponents(string componentsData)
  {
    bool anyMainComponent = false;
    // A lone token without '|' is parsed whole, so "E_12" sets EComponentID to 12. Anything left
    // after removing "E_" must be an integer, or int.Parse throws.
    if (!componentsData.Contains("|") && componentsData.Contains("E_"))
    {
      anyMainComponent = true;
      int componentId = int.Parse(componentsData.Replace("E_", string.Empty));
      // The parameter is written only when the ID changes, so an unchanged group leaves the
      // animator as it is.
      if (currentAnimator.GetInteger("EComponentID") != componentId)
      {
        currentAnimator.SetInteger("EComponentID", componentId);
      }
    }
    else
    {
      // With several tokens, only the first one holding "E_" counts. For example, "O1_3|E_12|E_14"
      // gives 12. Both branches break after that first match.
      foreach (string component in componentsData.Split('|'))
      {
        if (component.Contains("E_"))
        {
          anyMainComponent = true;
          int componentId = int.Parse(component.Replace("E_", string.Empty));
          if (currentAnimator.GetInteger("EComponentID") == componentId)
          {
            break;
          }
          else
          {
            currentAnimator.SetInteger("EComponentID", componentId);
          }
          break;
        }
      }
    }
    // When no main token is present, EComponentID goes back to 0, so a part from the previous
    // group does not keep playing.
    if (!anyMainComponent)
    {
      currentAnimator.SetInteger("EComponentID", 0);
    }
  }

  /// <summary>
  /// This function processes exercise components based on the provided type and component data.
  /// </summary>
  /// <param name="type">The type of component, either "override" or "additive".</param>
  /// <param name="componentsData">The data for the components.</param>
  private void ProcessExerciseAdditionalComponents(string type, string componentsData)
  {
    // Override tokens use the prefix "O" and additive tokens use "A". Any type string other than
    // "override" falls through to additive.
    string initialIdentifier = type == "override" ? "O" : "A";
    for (int i = 1; i <= MAX_ADDITIONAL_COMPONENTS_TO_TRACK; i++) // 5 is the max number of components defined in the Animator list
    {
      bool extraComponent = false;
      // For i = 2 this builds the token prefix "O2_" (or "A2_") and the parameter "O2ComponentID"
      // (or "A2ComponentID"). The animator must define all five parameters for each prefix.
      string currentIdentifier = initialIdentifier + i.ToString() + "_";
      string currentLayerParam = initialIdentifier + i.ToString() + "ComponentID";
      if (!componentsData.Contains("|") && componentsData.Contains(currentIdentifier))
      {
        extraComponent = true;
        // First the numbered prefix is stripped, then a bare "O_" or "A_". So "A2_7" yields 7.
        int componentId = int.Parse(componentsData.Replace(currentIdentifier, string.Empty).Replace(initialIdentifier + "_", string.Empty));
        if (currentAnimator.GetInteger(currentLayerParam) != componentId)
        {
          currentAnimator.SetInteger(currentLayerParam, componentId);
        }
      }
      else
      {
        // As with main components, only the first token that matches this slot is used. Later
        // duplicates for the same slot are ignored.
        foreach (string currentComponent in componentsData.Split('|'))
        {
          if (currentComponent.Contains(currentIdentifier))
          {
            extraComponent = true;
            int componentId = int.Parse(currentComponent.Replace(currentIdentifier, string.Empty).Replace(initialIdentifier + "_", string.Empty));
            if (currentAnimator.GetInteger(currentLayerParam) == componentId)
            {
              break;
            }
            else
            {
              currentAnimator.SetInteger(currentLayerParam, componentId);
            }
            break;
          }
        }
      }
      // Any slot from 1 to 5 that is missing from the data is cleared to 0 on every call.
      if (!extraComponent)
      {
        currentAnimator.SetInteger(currentLayerParam, 0);
      }
    }
  }

  /// <summary>
  /// This function processes the override components by calling the ProcessExerciseAdditionalComponents
  /// function with the override type and the specified component data.
  /// </summary>
  /// <param name="componentsData">The data of the components to be processed.</param>
  private void ProcessOverrideComponents(string componentsData)
  {
    ProcessExerciseAdditionalComponents("override", componentsData);
  }

  /// <summary>
  /// This function processes additive components by calling the ProcessExerciseAdditionalComponents
  /// function with the type "additive" and the specified components data.
  /// </summary>
  /// <param name="componentsData">The data of the components.</param>
  private void ProcessAdditiveComponents(string componentsData)
  {
    ProcessExerciseAdditionalComponents("additive", componentsData);
  }

  /// <summary>
  /// Waits for the sound effect and animator logic to complete before starting the mental task.
  /// </summary>
  private IEnumerator WaitForLerpBeforeMentalTutorial()
  {
    SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
    // The mental task tutorial does not start until every running lerp has finished, so its hand
    // positions are not read while the layout is still moving.
    while (activeLerps > 0)
    {
      yield return null;
    }
    ChangeState(InternalState.MentalTaskTutorial);
    // Clearing the handle lets StartMentalTutorial queue the tutorial again later.
    tutStartCoroutine = null;
  }

  /// <summary>
  /// Starts the mental tutorial once all active lerps have finished.
  /// </summary>
  public void StartMentalTutorial()
  {
    // Repeated taps while the coroutine is waiting are ignored, so only one state change is
    // queued.
    if (tutStartCoroutine == null)
    {
      tutStartCoroutine = StartCoroutine(WaitForLerpBeforeMentalTutorial());
    }
  }

  /// <summary>
  /// Simulates a hand click by shrinking the tutorial hand and spawning a click effect at its tip.
  /// </summary>
  /// <param name="clickDuration">The duration of the click action in seconds (default: 0.5).</param>
  private IEnumerator HandClick(float clickDuration = 0.5f)
  {
    // The hand is shrunk to 75% to show the press and restored after clickDuration.
    tutHandObj.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

    SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
    GameObject click = Instantiate(clickPrefab);
    // The click effect shares the hand's parent, so it uses the same local space as the hand
    // position below.
    click.transform.SetParent(tutHandObj.transform.parent);
    click.transform.localEulerAngles = Vector3.zero;
    click.transform.localScale = Vector3.one;
    Vector3 _clickPos = tutHandObj.transform.localPosition;
    // This places the effect at the hand's fingertip: 2.5% of the width to the left and half the
    // height up. For a 200 x 300 rect, that is x - 5 and y + 150.
    _clickPos.x -= tutHandObj.GetComponent<RectTransform>().rect.width * 0.025f;
    _clickPos.y += tutHandObj.GetComponent<RectTransform>().rect.height * 0.5f;
    click.transform.localPosition = _clickPos;

    yield return new WaitForSeconds(clickDuration);
    tutHandObj.transform.localScale = Vector3.one;
  }

  /// <summary>
  /// Updates the mental task tutorial by moving hand objects and playing audio clips.
  /// </summary>
  private void UpdateMentalTaskTutorial()
  {
    // Each step has two phases, switched by audioFired. When it is false, a single frame runs the
    // setup: play the next clip and reset the timers. When it is true, frames advance the
    // animation. A step moves on only once its clip has finished, or right away if the clip is
    // missing.
    switch (currentTutorialStep)
    {
      case 0:
        {
          // The hand is reparented on every frame of step 0, so it always draws on top inside the
          // mental task panel.
          tutHandObj.transform.SetParent(tutMentalTaskParent.transform);
          tutHandObj.transform.SetAsLastSibling();
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveInterval)
            {
              tutHandObj.SetActive(true);
              if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
              {
                if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[currentTutClipIndex]))
                {
                  currentTutorialStep++;
                  audioFired = false;
                }
              }
              else
              {
                currentTutorialStep++;
                audioFired = false;
              }
            }
          }
          else
          {
            // The clip index starts again at 0 here. Every later step increments it before
            // playing, so the clips list must follow the step order.
            currentTutClipIndex = 0;
            if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[currentTutClipIndex], "speech");
            }
            // Targets 0 to 5 are needed, in this order: start, icon, generate, begin, toggle,
            // tooltip. With fewer than six, the catch logs an error, and the positions read before
            // the failing index keep their new values while the rest keep their previous ones.
            if (tutHandTargets != null && tutHandTargets.Count > 0)
            {
              try
              {
                handStartPos = tutHandTargets[0].localPosition;
                handIconPos = tutHandTargets[1].localPosition;
                handGeneratePos = tutHandTargets[2].localPosition;
                handBeginPos = tutHandTargets[3].localPosition;
                handTogglePos = tutHandTargets[4].localPosition;
                handTooltipPos = tutHandTargets[5].localPosition;
              }
              catch
              {
                Debug.LogError("tutHandTargets not set!");
              }
            }

            // Reset temp variables
            audioFired = true;
            tutHandObj.transform.localPosition = handStartPos;
            tutHandObj.SetActive(false);
            tutRatingsParent.SetActive(false);
            tutEasyRatingTooltip.SetActive(false);
            tutClickBlocker.SetActive(true);
            tutBackButton.SetActive(true);
            pauseButton.SetActive(false);
            tutEasyRatingToggle.isOn = false;
            tutRatingsParent.transform.Find("RatingBoxes").Find("EffortlessButton").Find("Empty").gameObject.SetActive(true);
            tutRatingsParent.transform.Find("RatingBoxes").Find("EffortlessButton").Find("Ticked").gameObject.SetActive(false);

            // Fill in Mental Task
            string mentalTaskString = mentalTaskStrings[0];
            mentalTasksTextObj.text = mentalTaskString;
            handMoveTimer = 0f;
            // The hand appears after 1 second, and step 0 finishes only once the intro clip has
            // also stopped.
            handMoveInterval = 1f;
          }
          break;
        }

      case 1: // Select Mental Task
        {
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveDelay)
            {
              // The hand waits handMoveDelay and then moves over handMoveInterval. With a 1.5 s
              // delay and a 1 s interval, it reaches the icon 2.5 s after the clip starts.
              float _lerp = (handMoveTimer - handMoveDelay) / handMoveInterval;
              if (_lerp >= 1f)
              {
                tutHandObj.transform.localPosition = handIconPos;
                if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
                {
                  if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[currentTutClipIndex]))
                  {
                    currentTutorialStep++;
                    audioFired = false;
                  }
                }
                else
                {
                  currentTutorialStep++;
                  audioFired = false;
                }
              }
              else
              {
                Vector3 _moveToPos = Vector3.Lerp(handStartPos, handIconPos, _lerp);
                tutHandObj.transform.localPosition = _moveToPos;
              }
            }
          }
          else
          {
            currentTutClipIndex++;
            if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[currentTutClipIndex], "speech");
            }
            audioFired = true;
            handMoveTimer = 0f;
            handMoveDelay = 1.5f;
            handMoveInterval = 1f;
          }
          break;
        }

      case 2: // Mental Task text appears
        {
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveDelay)
            {
              float _lerp = (handMoveTimer - handMoveDelay) / handMoveInterval;
              if (_lerp >= 1f)
              {
                tutHandObj.transform.localPosition = handGeneratePos;
                // clickFired makes the click and the text swap happen once, even though this
                // branch runs every frame until the clip ends.
                if (!clickFired)
                {
                  clickFired = true;
                  StartCoroutine(HandClick(0.5f));
                  // Replace Mental Task String
                  string mentalTaskString = MCP.Text("sessions_mentaltask_video_task01");
                  mentalTasksTextObj.text = mentalTaskString;
                }

                if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
                {
                  if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[currentTutClipIndex]))
                  {
                    currentTutorialStep++;
                    audioFired = false;
                  }
                }
                else
                {
                  currentTutorialStep++;
                  audioFired = false;
                }
              }
              else
              {
                Vector3 _moveToPos = Vector3.Lerp(handIconPos, handGeneratePos, _lerp);
                tutHandObj.transform.localPosition = _moveToPos;
              }
            }
          }
          else
          {
            currentTutClipIndex++;
            if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[currentTutClipIndex], "speech");
            }
            audioFired = true;
            clickFired = false;
            handMoveTimer = 0f;
            // The 6 s delay holds the hand on the generate button while the narration plays.
            handMoveDelay = 6f;
            handMoveInterval = 1f;
          }
          break;
        }

      case 3: // Mental Task scene change and mental task appears
        {
          if (audioFired)
          {
            // From this step the hand lives under the screen that holds StartButton, placed just
            // above it in draw order, so it can reach the begin button outside the mental task
            // panel.
            tutHandObj.transform.SetParent(tutMentalTaskParent.transform.parent.parent);
            tutHandObj.transform.SetSiblingIndex(tutMentalTaskParent.transform.parent.parent.Find("StartButton").GetSiblingIndex() + 1);
            Vector3 _currentPos = tutHandObj.transform.localPosition;

            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveDelay)
            {
              // Each frame lerps from the hand's current position rather than a fixed start. Over
              // the 6 s span (interval × 6), this gives an eased approach that settles on
              // handBeginPos.
              float _lerp = (handMoveTimer - handMoveDelay) / (handMoveInterval * 6);
              if (_lerp >= 1f)
              {
                tutHandObj.transform.localPosition = handBeginPos;
                if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
                {
                  if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[currentTutClipIndex]))
                  {
                    currentTutorialStep++;
                    audioFired = false;
                    // The begin press happens once, on the frame the step advances, and only after
                    // the narration has finished.
                    if (!clickFired)
                    {
                      clickFired = true;
                      StartCoroutine(HandClick(0.5f));
                    }
                  }
                }
                else
                {
                  currentTutorialStep++;
                  audioFired = false;
                  if (!clickFired)
                  {
                    clickFired = true;
                    StartCoroutine(HandClick(0.5f));
                  }
                }
              }
              else
              {
                Vector3 _moveToPos = Vector3.Lerp(_currentPos, handBeginPos, _lerp);
                tutHandObj.transform.localPosition = _moveToPos;
              }
            }
          }
          else
          {
            currentTutClipIndex++;
            if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[currentTutClipIndex], "speech");
            }
            audioFired = true;
            clickFired = false;
            handMoveTimer = 0f;
            // There is a 10 s wait before the hand heads to the begin button.
            handMoveDelay = 10f;
            handMoveInterval = 1f;
          }
          break;
        }

      case 4: // Animate Mental Task canvas off screen
        {
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            // This step has no delay. The panel slides from the onscreen position to the end
            // position over handMoveInterval, which is 2 s.
            float _lerp = handMoveTimer / handMoveInterval;

            if (_lerp >= 1f)
            {
              tutMentalTaskParent.transform.localPosition = tutMentalTaskEndPos;
              if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
              {
                if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[currentTutClipIndex]))
                {
                  currentTutorialStep++;
                  audioFired = false;
                }
              }
              else
              {
                currentTutorialStep++;
                audioFired = false;
              }
            }
            else
            {
              Vector3 _moveToPos = Vector3.Lerp(tutMentalTaskOnscreenPos, tutMentalTaskEndPos, _lerp);
              tutMentalTaskParent.transform.localPosition = _moveToPos;
            }
          }
          else
          {
            currentTutClipIndex++;
            if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[currentTutClipIndex], "speech");
            }
            audioFired = true;
            handMoveTimer = 0f;
            handMoveInterval = 2f;
            // The panel is snapped onscreen and activated before the slide starts, so the slide
            // always begins from a known position.
            tutMentalTaskParent.transform.localPosition = tutMentalTaskOnscreenPos;
            tutMentalTaskParent.SetActive(true);
          }

          break;
        }

      case 5: // Activity instructions appear (resume activity)
        {
          // The panel background is made transparent on every frame of this step, so the activity
          // demo behind it stays visible.
          mentalTaskCanvas.transform.Find("MentalTaskUIPanel").GetComponent<Image>().color = Color.clear;
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveInterval)
            {
              // This step uses the last clip in the list instead of currentTutClipIndex, so the
              // demo narration must be the final entry.
              if (mentalTaskTutorialClips != null && mentalTaskTutorialClips[mentalTaskTutorialClips.Count - 1] != null)
              {
                if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[mentalTaskTutorialClips.Count - 1]))
                {
                  currentTutorialStep++;
                  audioFired = false;

                  // Both triggers are fired before the parameters are reset, so the animator
                  // leaves the end state of the demo cleanly.
                  currentAnimator.SetTrigger(exitParam); // Exit from end of activity V2 animation state
                  currentAnimator.SetTrigger(allRepsCompleteParam); // All activity repetitions complete
                  ResetAllActivityV2ComponentsAndAnimatorParameters();
                }
              }
              else
              {
                currentTutorialStep++;
                audioFired = false;

                currentAnimator.SetTrigger(exitParam); // Exit from end of activity V2 animation state
                currentAnimator.SetTrigger(allRepsCompleteParam); // All activity repetitions complete
                ResetAllActivityV2ComponentsAndAnimatorParameters();
              }
            }
          }
          else
          {
            // Play the first good demo
            currentAnimator.transform.parent.gameObject.SetActive(true);
            // The demo forces main component 18, then triggers Go with the interval beep off.
            currentAnimator.SetInteger("EComponentID", 18);
            currentAnimator.SetTrigger(goParam); // Play "Go"
            currentAnimator.SetBool(intervalBeepParam, false);
            if (mentalTaskTutorialClips != null && mentalTaskTutorialClips[mentalTaskTutorialClips.Count - 1] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[mentalTaskTutorialClips.Count - 1], "speech");
            }
            audioFired = true;
            handMoveTimer = 0f;
            // The demo runs for at least 10 s and ends only once its clip has also finished.
            handMoveInterval = 10f;
          }
          break;
        }

      case 6: // Easy "rating" is checked on
        {
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            float _lerp = handMoveTimer / handMoveInterval;
            if (_lerp >= 1f)
            {
              tutRatingsParent.transform.localPosition = tutRatingOnscreenPos;
              currentTutorialStep++;
              audioFired = false;
            }
            else
            {
              Vector3 _moveToPos = Vector3.Lerp(tutRatingBeginPos, tutRatingOnscreenPos, _lerp);
              tutRatingsParent.transform.localPosition = _moveToPos;
            }
          }
          else
          {
            // This step plays no clip, so currentTutClipIndex is left unchanged. The next step's
            // increment then continues from the clip before the demo.
            audioFired = true;
            clickFired = false;
            currentAnimator.transform.parent.gameObject.SetActive(false);
            handMoveTimer = 0f;
            handMoveInterval = 1f;
            tutMTIcon.SetActive(false);
            tutMentalTaskParent.transform.localPosition = tutMentalTaskOnscreenPos;
            tutMentalTaskParent.SetActive(false);
            // The rating panel is placed at its start position before it is shown, then slides
            // onscreen over 1 s.
            tutRatingsParent.transform.localPosition = tutRatingBeginPos;
            tutRatingsParent.SetActive(true);
          }
          break;
        }

      case 7: // Mental Task toggle Turns On
        {
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveDelay)
            {
              float _lerp = (handMoveTimer - handMoveDelay) / handMoveInterval;
              if (_lerp >= 1f)
              {
                tutHandObj.transform.localPosition = handTogglePos;
                if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
                {
                  if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[currentTutClipIndex]))
                  {
                    currentTutorialStep++;
                    audioFired = false;
                    if (!clickFired)
                    {
                      // The coroutine sets clickFired itself and swaps the Empty and Ticked images
                      // only after the press animation ends.
                      StartCoroutine(TurnOnMentalTaskTutorialToggle());
                    }
                  }
                }
                else
                {
                  currentTutorialStep++;
                  audioFired = false;
                }
              }
              else
              {
                // The clamp keeps the hand from being placed before handBeginPos.
                if (_lerp < 0f)
                  _lerp = 0f;
                Vector3 _moveToPos = Vector3.Lerp(handBeginPos, handTogglePos, _lerp);
                tutHandObj.transform.localPosition = _moveToPos;
              }
            }
          }
          else
          {
            currentTutClipIndex++;
            if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[currentTutClipIndex], "speech");
            }
            audioFired = true;
            clickFired = false;
            handMoveTimer = 0f;
            handMoveDelay = 0.5f;
            handMoveInterval = 1.5f;
          }
          break;
        }

      case 8: // Mental Task tooltip appear
        {
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveDelay)
            {
              float _lerp = (handMoveTimer - handMoveDelay) / handMoveInterval;
              if (_lerp >= 1f)
              {
                if (!clickFired)
                {
                  clickFired = true;
                  StartCoroutine(HandClick(0.5f));
                }
                tutHandObj.transform.localPosition = handTooltipPos;
                tutEasyRatingTooltip.SetActive(true);
                // The tooltip is drawn just above the hand, and the mental task canvas is moved to
                // the back, so neither covers the tooltip.
                tutEasyRatingTooltip.transform.SetSiblingIndex(tutHandObj.transform.GetSiblingIndex() + 1);
                mentalTaskCanvas.transform.SetAsFirstSibling();
                if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
                {
                  if (!SoundManager.Instance.IsSoundPlaying(mentalTaskTutorialClips[currentTutClipIndex]))
                  {
                    currentTutorialStep++;
                    audioFired = false;
                  }
                }
                else
                {
                  currentTutorialStep++;
                  audioFired = false;
                }
              }
              else
              {
                Vector3 _moveToPos = Vector3.Lerp(handTogglePos, handTooltipPos, _lerp);
                tutHandObj.transform.localPosition = _moveToPos;
              }
            }
          }
          else
          {
            currentTutClipIndex++;
            if (mentalTaskTutorialClips != null && currentTutClipIndex < mentalTaskTutorialClips.Count && mentalTaskTutorialClips[currentTutClipIndex] != null)
            {
              SoundManager.Instance.PlaySound(mentalTaskTutorialClips[currentTutClipIndex], "speech");
            }
            audioFired = true;
            clickFired = false;
            handMoveTimer = 0f;
            handMoveDelay = 1f;
            handMoveInterval = 1f;
            tutHandObj.transform.SetAsLastSibling();
          }

          break;
        }

      case 9: // Mental Task move off screen, MT state ends
        {
          if (audioFired)
          {
            handMoveTimer += Time.deltaTime;
            if (handMoveTimer > handMoveDelay)
            {
              tutEasyRatingTooltip.SetActive(false);
              float _lerp = (handMoveTimer - handMoveDelay) / handMoveInterval;
              if (_lerp >= 1f)
              {
                firstMT = false;
                // This step waits 3 s, hides the tooltip and slides the ratings off over 1 s. The
                // tutorial ends only when that slide is complete.
                EndMTTutorial(false);
              }
              else
              {
                Vector3 _moveToPos = Vector3.Lerp(tutRatingOnscreenPos, tutRatingEndPos, _lerp);
                tutRatingsParent.transform.localPosition = _moveToPos;
              }
            }
          }
          else
          {
            audioFired = true;
            handMoveTimer = 0f;
            handMoveDelay = 3f;
            handMoveInterval = 1f;
            tutHandObj.transform.SetAsLastSibling();
          }
          break;
        }
    }
  }

  /// <summary>
  /// Turns on the Mental Task Tutorial toggle.
  /// </summary>
  private IEnumerator TurnOnMentalTaskTutorialToggle()
  {
    clickFired = true;
    yield return StartCoroutine(HandClick(0.5f));
    tutRatingsParent.transform.Find("RatingBoxes").Find("EffortlessButton").Find("Empty").gameObject.SetActive(false);
    tutRatingsParent.transform.Find("RatingBoxes").Find("EffortlessButton").Find("Ticked").gameObject.SetActive(true);
  }

  /// <summary>
  /// Ends the Mental Task tutorial.
  /// </summary>
  /// <param name="returnToOverview">Should the state change after the tutorial has finished?</param>
  private void EndMTTutorial(bool returnToOverview)
  {
    ChangeState(InternalState.MentalTask);

    // Reset temp variables
    tutVideoButton.SetActive(true);
    tutClickBlocker.SetActive(false);
    tutBackButton.SetActive(false);
    pauseButton.SetActive(true);
    // Both the current clip and the demo clip (the last entry) are stopped, since either may still
    // be playing when the tutorial ends.
    SoundManager.Instance.StopSound(mentalTaskTutorialClips[currentTutClipIndex]);
    SoundManager.Instance.StopSound(mentalTaskTutorialClips[mentalTaskTutorialClips.Count - 1]);
    currentAnimator.transform.parent.gameObject.SetActive(false);
    audioFired = false;
    currentTutClipIndex = 0;

    ResetAllActivityV2ComponentsAndAnimatorParameters();

    CreateWaitingPopup(false);
    // The value 1 is recorded for seen oblavan boost. The retry count starts at 0, and
    // returnToOverview is passed on to the success callback.
    StartCoroutine(MCP.UpdateSeenOblavanBoost(UpdateSeenOblavanBoostSuccess, UpdateSeenOblavanBoostFailed, 1, returnToOverview, 0));
  }

  /// <summary>
  /// Triggered when the UpdateSeenOblavanBoost request succeeds.
  /// </summary>
  /// <param name="returnToOverview">Should the state change after the tutorial has finished?</param>
  private void UpdateSeenOblavanBoostSuccess(bool returnToOverview)
  {
    waitingPopup.gameObject.SetActive(false);
    if (returnToOverview) ChangeState(InternalState.Overview);
  }

  /// <summary>
  /// Retries the UpdateSeenOblavanBoost request.
  /// </summary>
  /// <param name="seenOblavanBoost">Has the user seen oblavan boost (0 = No, 1 = Yes)?</param>
  /// <param name="returnToOverview">Should the state change after the tutorial has finished?</param>
  /// <param name="success">The function to run if the user successfully retries the request</param>
  private void RetryUpdateSeenOblavanBoost(int seenOblavanBoost, bool returnToOverview, System.Action<bool> success)
  {
    CreateWaitingPopup(false);
    // A retry from the popup starts again at count 0, so it gets a fresh series of automatic
    // retries.
    UpdateSeenOblavanBoostFailed(0, seenOblavanBoost, returnToOverview, success);
  }

  /// <summary>
  /// Triggered when the UpdateSeenOblavanBoost request fails.
  /// </summary>
  /// <param name="_retryNumber">The current retry number.</param>
  /// <param name="seenOblavanBoost">Has the user seen oblavan boost (0 = No, 1 = Yes)?</param>
  /// <param name="returnToOverview">Should the state change after the tutorial has finished?</param>
  /// <param name="success">The function to run if the user successfully retries the request</param>
  private void UpdateSeenOblavanBoostFailed(int _retryNumber, int seenOblavanBoost, bool returnToOverview, System.Action<bool> success)
  {
    // Retries are made automatically until the count passes 3. After that, the user chooses in the
    // error popup.
    if (_retryNumber > 3)
    {
      waitingPopup.gameObject.SetActive(false);
      MCP.CreateErrorPopup<int, bool, System.Action<bool>>(RetryUpdateSeenOblavanBoost, seenOblavanBoost, returnToOverview, success, sidebarCanvas);
    }
    else
    {
      StartCoroutine(MCP.UpdateSeenOblavanBoost(success, UpdateSeenOblavanBoostFailed, seenOblavanBoost, returnToOverview, _retryNumber));
    }
  }

  /// <summary>
  /// Increments the activity master index. This function sets the pauseActivated flag to false and
  /// calls the IncrementActivityMaster() method if the activity master is less than g_groupIndex.
  /// </summary>
  private void MarkUpListNext()
  {
    pauseActivated = false;
    // The index never moves past g_groupIndex.
    if (currentActivityMaster < g_groupIndex)
    {
      IncrementActivityMaster();
      StopPrompts();
    }
  }

  /// <summary>
  /// Goes the mark-up list back by one activity master, updating the highlight and resizing.
  /// If the current activity master is the first one and repetitions remain, it wraps to the last one and decrements the repetitions.
  /// </summary>
  private void MarkUpListBack()
  {
    pauseActivated = false;
    if (currentActivityMaster > 0)
    {
      DecrementActivityMaster();
      if (activityTextObjs != null && activityTextObjs.Count > 0)
      {
        // The instruction just left (index + 1) is passed along with the new one, so the old
        // highlight can be cleared.
        StartCoroutine(HighlightAndResizeForCurrentInstruction(activityTextObjs[currentActivityMaster], activityTextObjs[currentActivityMaster + 1], 0f));
      }
    }
    else if (currentActivityMaster == 0 && currentRepeats > 0)
    {
      // Stepping back from the first instruction of a repeat wraps to the last instruction
      // (g_groupIndex - 1) of the previous repeat. This happens only while repeats remain.
      currentActivityMaster = g_groupIndex - 1;
      DecrementRepitions();
      if (activityTextObjs != null && activityTextObjs.Count > 0)
      {
        StartCoroutine(HighlightAndResizeForCurrentInstruction(activityTextObjs[currentActivityMaster], activityTextObjs[0], 0f));
      }
    }
  }

  /// <summary>
  /// Increases the current activity master by one and updates other activity-related flags.
  /// </summary>
  private void IncrementActivityMaster()
  {
    Debug.LogWarning("Incrementing Activity Master Index to " + (currentActivityMaster + 1).ToString());
    currentActivityMaster++;
    if (currentActivityMaster > maxAchievedActivityMaster)
    {
      // maxAchievedActivityMaster only grows, so SetToCurrentInstruction can jump back to the
      // furthest point reached.
      maxAchievedActivityMaster = currentActivityMaster;
    }
    processComponentsTimer = 0f;
    SetCurrentActivityDifficulty();
    hasInstructionChanged = true;
  }

  /// <summary>
  /// Decrements the activity master index by one and sets the flag to indicate that the instruction has changed.
  /// </summary>
  private void DecrementActivityMaster()
  {
    Debug.LogWarning("Decrementing Activity Master Index to " + (currentActivityMaster - 1).ToString());
    currentActivityMaster--;
    hasInstructionChanged = true;
  }

  /// <summary>
  /// Increments the number of repetitions.
  /// </summary>
  private void IncrementRepitions()
  {
    currentRepeats++;
    StartCoroutine(ExpandToFadeGameObject(expander));
    hasInstructionChanged = true;
  }

  /// <summary>
  /// Sets the current instruction to the max achieved activity.
  /// </summary>
  private void SetToCurrentInstruction()
  {
    if (activityTextObjs != null && activityTextObjs.Count > 0 && currentActivityMaster < activityTextObjs.Count)
    {
      // The highlight is started before currentActivityMaster is overwritten, so the current index
      // is still the instruction being left.
      StartCoroutine(HighlightAndResizeForCurrentInstruction(activityTextObjs[maxAchievedActivityMaster], activityTextObjs[currentActivityMaster], 0f));

      // Set our current activity master to the max allowed
      currentActivityMaster = maxAchievedActivityMaster;

      // Empty our instruction timer
      EmptyTimer();
    }
    hasInstructionChanged = true;
  }
  /// <summary>
  /// Decrements the number of repetitions by one and sets a flag indicating that the instruction has changed.
  /// </summary>
  private void DecrementRepitions()
  {
    currentRepeats--;
    hasInstructionChanged = true;
  }

  /// <summary>
  /// Retrieves the tasks scroll height based on the given text and width.
  /// </summary>
  /// <param name="_text">The text to calculate the scroll height for.</param>
  /// <param name="_width">The width of the text container.</param>
  /// <returns>The calculated scroll height.</returns>
  private float GetTaskScrollHeight(string _text, float _width)
  {
    // The height comes from an IMGUI GUIStyle at font size 16 with word wrap, not from the
    // TextMeshPro component.
    return new GUIStyle
    {
      font = SolriVioUtility.defaultFont,
      fontSize = 16,
      wordWrap = true,
    }.CalcHeight(new GUIContent(_text), _width);
  }

  /// <summary>
  /// Selects a random mental task from the list of mental task strings and updates the mental tasks text object.
  /// Also updates the height of the parent container of the mental tasks text object based on the selected text.
  /// </summary>
  public void SelectRandomMentalTask()
  {
    SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
    // The int version of Random.Range excludes the upper bound, so every index is valid. An empty
    // array would still throw when indexed.
    int randomIndex = Random.Range(0, mentalTaskStrings.Length);
    string mentalTaskString = mentalTaskStrings[randomIndex];
    mentalTasksTextObj.text = mentalTaskString;

    GameObject _parent = mentalTasksTextObj.transform.parent.gameObject;
    Vector2 _scrollTasks = _parent.GetComponent<RectTransform>().sizeDelta;
    // Only the height changes. The width stays as it was, so the wrapped text fits its container.
    _parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_scrollTasks.x, GetTaskScrollHeight(mentalTaskString, _scrollTasks.x));
  }

  /// <summary>
  /// Dismisses the audio warning popup by setting its active state to false.
  /// </summary>
  public void DismissAudioWarningPopup()
  {
    if (audioWarningPopup != null)
    {
      audioWarningPopup.SetActive(false);
    }
  }
  #endregion

  /// <summary>
  /// Starts the exercise session.
  /// </summary>
  /// <param name="isInitial">Is this the initial exercise session?</param>
  public void StartExercise(bool isInitial = false)
  {
    // startClicked stops repeated taps from starting a second transition. It is not cleared in
    // this method.
    if (!startClicked)
    {
      startClicked = true;
      MCP.Log("OblavanSessions::StartExercise(" + isInitial.ToString() + ") called", 1);
      bool forceMentalTask = false;
      if (MCP.exerciseTester == 1 && MCP.isDebug)
      {
        forceMentalTask = debugForceBoostCheckbox.isOn;
      }
      else
      {
        // Outside test mode, the mental task is forced only on the first or second activity, and
        // only when its flag is set.
        if (activityIndex == 0 && useMTOnFirst)
        {
          forceMentalTask = true;
        }
        else if (activityIndex == 1 && useMTOnSecond)
        {
          forceMentalTask = true;
        }
        if (MCP.isDebug)
        {
          if (!forceMentalTask)
            forceMentalTask = debugForceBoostCheckbox.isOn;
          // In debug, a forced mental task also sets the matching flag, so later checks treat the
          // activity as a mental task activity.
          if (!useMTOnFirst && activityIndex == 0 && forceMentalTask) useMTOnFirst = true;
          if (!useMTOnSecond && activityIndex == 1 && forceMentalTask) useMTOnSecond = true;
        }
      }
      if (isInitial || forceMentalTask) SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
      if (forceMentalTask)
      {
        if (internalState == InternalState.MentalTask)
        {
          StartCoroutine(MentalTaskToActivityTransition());
        }
        else
        {
          StartCoroutine(OverviewToMentalTaskScreen());
        }
      }
      else if (GameObject.Find("MiddlePanel") != null && overviewCanvas.activeInHierarchy)
      {
        StartCoroutine(OverviewToActivityTransition());
      }
      GetPosterDataForGroup();
    }
  }

  /// <summary>
  /// Searches for the selected exercise based on user input.
  /// </summary>
  public void SearchForExercise()
  {
    if (!string.IsNullOrEmpty(searchInputObj.text))
    {
      MCP.Log("OblavanSessions::SearchForExercise() called", 1);

      // Stopping a coroutine by name affects only coroutines started with that same string name.
      StopCoroutine("WaitForBeginBeforeStartingAnim");
      StopCoroutine("ResetAnimFinished");
      if (nextInstructionCoroutine != null) StopCoroutine(nextInstructionCoroutine);
      nextInstructionCalled = false;
      StopCurrentAudioInstruction();

      // Button sound effect
      SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

      // Reset avatars
      StopCoroutine("SwapAvatars");
      StartCoroutine(SwapAvatars(true, 0.5f));

      // Try to find exercise
      string searchTerm = searchInputObj.text.ToUpper();
      bool exerciseFound = SelectExercise(searchTerm);

      // Only change state if the exercise has been found
      if (exerciseFound)
      {
        ChangeState(InternalState.Overview);
        teachingGoFlagged = false;
        nextInstructionCalled = false;
        minTeachingTimer = 0f;
        currentRepeats = 0;
        PlayAnimation();
      }
    }
  }
}
