/*
 * Pops up a localized tip whose step picks both the text and which step objects are active. Hiding
 * plays a drop animation before the object deactivates itself. isHiding stops a second Hide from
 * restarting the drop, and Show cancels a drop that is in progress.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class TipDialog : MonoBehaviour {

    public TextMeshProUGUI tipText;
    public TipStep[] tipSteps;

    Animator animator;

    bool isHiding = false;

    /// <summary>
    /// Starts at -1 so the first NextStep shows step 0. Out-of-range steps are ignored, but the
    /// counter still advances.
    /// </summary>
    int currentStep = -1;

    void Start() {
        animator = GetComponent<Animator>();
    }

    public void Show() {
        if(!gameObject.activeSelf) {
            // When the object is inactive, Show only activates it; no pop animation is played from
            // here.
            gameObject.SetActive(true);
        }
        else {
            // Cancels a pending hide and replays the pop animation, so the panel stays up.
            StopCoroutine("HidePanel");
            isHiding = false;
            animator.Play("TipPopAnim");
        }
    }

    public void Hide() {
        // A hide already playing is left to finish.
        if(gameObject.activeSelf && !isHiding) {
            StopCoroutine("HidePanel");
            StartCoroutine("HidePanel");
        }
    }  

    public void NextStep() {
        ShowStep(++currentStep);
    }

    public void ShowStep(int stepCount) {

        if(stepCount < 0 || stepCount >= tipSteps.Length) {
            return;
        }

        UpdateStepText(stepCount);
        UpdateGameObjects(stepCount);

        Show();

    }

    void UpdateStepText(int stepCount) {
        string stringTerm = tipSteps[stepCount].textTermID;
        if(string.IsNullOrEmpty(stringTerm)) {
            return;
        }
        tipText.text = I2.Loc.ScriptLocalization.Get(stringTerm);
    }

    void UpdateGameObjects(int stepCount) {
        if(tipSteps[stepCount].gameObjects == null) {
            return;
        }
        // Activates the chosen step's objects and deactivates those of every other step.
        for(int i = 0; i < tipSteps.Length; i++) {
            foreach(GameObject go in tipSteps[i].gameObjects) {
                go.SetActive(i == stepCount);
            }
        }
    }

    IEnumerator HidePanel() {
        if(isHiding) {
            yield break;
        }
        isHiding = true;
        animator.Play("TipDropAnim");

        // Waits one length of the current layer-0 animation state before deactivating the step
        // objects and the dialog.
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

        for(int i = 0; i < tipSteps.Length; i++) {
            foreach(GameObject go in tipSteps[i].gameObjects) {
                go.SetActive(false);
            }
        }

        gameObject.SetActive(false);
        isHiding = false;
    }
}
