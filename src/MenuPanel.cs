/*
 * Base class for panels that slide sideways. Show tweens the anchored X from 606 to 0 over
 * TweenTime, Hide tweens it from 0 to -606 in three quarters of that time, and iTween delivers
 * each step to MoveTweenUpdate by name. Subclasses add behaviour through OnShow, OnHide and
 * OnStart; the first two run right after their tween starts. An assigned back button raises
 * OnBackClicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPanel : MonoBehaviour
{
    /// <summary>
    /// Shared by all panels and read by MenuController. It stays zero until some panel's Awake sets
    /// it.
    /// </summary>
    public static float TweenTime { get; private set; }

    private RectTransform rectTrans;

    private Vector2 startPos = new Vector2(606, 0f);
    private Vector2 targetPos = new Vector2(Vector2.zero.x, Vector2.zero.y);
    private Vector2 offPos = new Vector2(-606, 0f);

    [Tooltip("Optional")]
    [SerializeField]
    private Button backButton;

    public event System.Action OnBackClicked;

    // Use this for initialization
    void Awake()
    {
        TweenTime = .3f;
        rectTrans = GetComponent<RectTransform>();

        if (backButton != null)
        {
            backButton.onClick.AddListener(BackButtonClicked);
        }
    }

    // Use this for initialization
    void Start()
    {
        OnStart();
    }

    void BackButtonClicked()
    {
        // The null check skips the raise when no listener has subscribed.
        if (OnBackClicked != null)
            OnBackClicked();
    }

    public void Show()
    {
        iTween.ValueTo(gameObject,
              iTween.Hash(
              "from", startPos,
              "to", targetPos,
              "time", TweenTime,
              "easetype", iTween.EaseType.easeInOutSine,
              "onupdate", "MoveTweenUpdate"
            ));

        OnShow();
    }

    public void Hide()
    {
        iTween.ValueTo(gameObject,
                iTween.Hash(
                "from", targetPos,
                "to", offPos,
                "time", TweenTime * .75f,
                "easetype", iTween.EaseType.easeInSine,
                "onupdate", "MoveTweenUpdate"
              ));

        OnHide();
    }

    void MoveTweenUpdate(Vector2 newPos)
    {
        rectTrans.anchoredPosition = newPos;
    }

    protected virtual void OnShow()
    {
        //OVERRIDE
    }

    protected virtual void OnHide()
    {
        //OVERRIDE
    }

    protected virtual void OnStart()
    {
        //OVERRIDE
    }
}
