/*
 * Capture menu panel that also tweens every render camera's local position, in from the left on
 * show and out to the right on hide. iTween drives a Vector2 and calls CamMoveTweenUpdate by name
 * on each step. The start and stop buttons switch the head model and the tracker together.
 */
using UnityEngine;
using System.Collections.Generic;

public class CapturePanel : MenuPanel {

    [SerializeField]
    private GameObject trackedHeadModel;
    [SerializeField]
    private List<Camera> renderCameras;
    [SerializeField]
    private Tracker tracker;

    private Vector2 camStartPos = new Vector2(-101, 0f);
    private Vector2 camTargetPos = new Vector2(Vector2.zero.x, Vector2.zero.y);
    private Vector2 camOffPos = new Vector2(101f, 0f);
    

    protected override void OnShow()
    {
        iTween.ValueTo(gameObject,
              iTween.Hash(
              "from", camStartPos,
              "to", camTargetPos,
              "time", TweenTime,
              "easetype", iTween.EaseType.easeOutBack,
              "onupdate", "CamMoveTweenUpdate"
            ));
    }

    protected override void OnHide()
    {
        iTween.ValueTo(gameObject,
                iTween.Hash(
                "from", camTargetPos,
                "to", camOffPos,
                "time", TweenTime,
                "easetype", iTween.EaseType.easeOutBack,
                "onupdate", "CamMoveTweenUpdate"
              ));
    }

    /// <summary>
    /// iTween finds this method by its string name, so renaming it breaks both tweens. Assigning a
    /// Vector2 sets each camera's local Z to zero.
    /// </summary>
    void CamMoveTweenUpdate(Vector2 newPos)
    {
        renderCameras.ForEach(e => e.transform.localPosition = newPos);
    }

    public void StartTrackingPressed()
    {
        trackedHeadModel.SetActive(true);
        tracker.SetTrackingEnabled(true);
    }

    public void StopTrackingPressed()
    {
        trackedHeadModel.SetActive(false);
        tracker.SetTrackingEnabled(false);
    }

    public void WandPressed()
    {

    }

}
