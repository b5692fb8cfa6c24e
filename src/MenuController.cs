/*
 * Switches menu panels. Button clicks and the panels' back events each start SwitchPanelRoutine,
 * which hides the current panel, waits half the tween time, then shows the new panel and records
 * it as current. Start wires the listeners and treats the main menu as already on screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{
    public MenuPanel mainMenuPanel;
    public MenuPanel textTestPanel;
    public MenuPanel imageTestPanel;
    public MenuPanel captureTestPanel;
    public MenuPanel carouselTestPanel;

    public Button textTestBtn;
    public Button carouselTestBtn;
    public Button imageTestBtn;
    public Button captureTestBtn;

    private MenuPanel currentPanel;

	// Use this for initialization
	void Start ()
    {
        textTestBtn.onClick.AddListener(TextTestBtnClicked);
        imageTestBtn.onClick.AddListener(ImageTestBtnClicked);
        captureTestBtn.onClick.AddListener(CaptureTestBtnClicked);
        carouselTestBtn.onClick.AddListener(CarouselTestBtnClicked);

        textTestPanel.OnBackClicked += OnBackClicked_Handler;
        imageTestPanel.OnBackClicked += OnBackClicked_Handler;
        captureTestPanel.OnBackClicked += OnBackClicked_Handler;
        carouselTestPanel.OnBackClicked += OnBackClicked_Handler;

        // The main menu counts as displayed at start, so the first switch hides it before showing
        // the chosen panel.
        currentPanel = mainMenuPanel;
    }

    void OnBackClicked_Handler()
    {
        DisplayMainMenu();
    }

    void TextTestBtnClicked()
    {
        StartCoroutine(SwitchPanelRoutine(textTestPanel));
    }

    void ImageTestBtnClicked()
    {
        StartCoroutine(SwitchPanelRoutine(imageTestPanel));
    }

    void CarouselTestBtnClicked()
    {
        StartCoroutine(SwitchPanelRoutine(carouselTestPanel));
    }

    void CaptureTestBtnClicked()
    {
        StartCoroutine(SwitchPanelRoutine(captureTestPanel));
    }

    public void DisplayMainMenu()
    {
        StartCoroutine(SwitchPanelRoutine(mainMenuPanel));
    }

    IEnumerator SwitchPanelRoutine(MenuPanel newPanel)
    {
        if (currentPanel != null)
        {
            currentPanel.Hide();
        }

        // Half of TweenTime, 0.15 s with the 0.3 s set in MenuPanel.Awake, while Hide runs 0.225
        // s, so the new panel starts sliding in while the old one is still leaving.
        yield return new WaitForSeconds(MenuPanel.TweenTime / 2);

        currentPanel = newPanel;
        currentPanel.Show();
    }
}
