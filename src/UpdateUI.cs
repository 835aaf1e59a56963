/*
 * Drives the update screen. Awake finds the tip text, progress bar and a two-button popup by fixed
 * child paths. It wires each button to run its stored callback and then close the popup. Callers
 * set the tip, progress and visibility. ShowPopup fills in the popup and stores the callbacks used
 * by the next click.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateUI : MonoBehaviour {

    private Text mText;
    private Image mImage;
    private Image mBG;

    private GameObject mPopup;
    private Text mPopupTitle;
    private Text mPopupContent;
    private Text mBtnLeftText, mBtnRightText;
    private OnUpdateBtnClick mBtnLeftClick;
    private OnUpdateBtnClick mBtnRightClick;

    private bool mIsTitleChange = false;
    private bool mIsProgressChange = false;

    private string mTitle;
    private float mMaxProgress, mCurProgress;

    public delegate void OnUpdateBtnClick();

	void Awake ()
    {
        // Each path must exist under this object, or Find returns null and Awake throws.
        mText = transform.Find("TipsText").GetComponent<Text>();
        mImage = transform.Find("Progress").GetComponent<Image>();
        mBG = transform.Find("ProgressBg").GetComponent<Image>();

        mPopup = transform.Find("Popup").gameObject;
        mPopupTitle = transform.Find("Popup/Title").GetComponent<Text>();
        mPopupContent = transform.Find("Popup/Content").GetComponent<Text>();
        Button btnLeft = transform.Find("Popup/BtnLeft").GetComponent<Button>();
        Button btnRight = transform.Find("Popup/BtnRight").GetComponent<Button>();

        mBtnLeftText = transform.Find("Popup/BtnLeft/Text").GetComponent<Text>();
        mBtnRightText = transform.Find("Popup/BtnRight/Text").GetComponent<Text>();

        btnLeft.onClick.AddListener(() =>
            {
                // With no callback stored the click does nothing and the popup stays open.
                if (mBtnLeftClick != null)
                {
                    mBtnLeftClick();
                    ClosePopup();
                }
            });

        btnRight.onClick.AddListener(() =>
            {
                if (mBtnRightClick != null)
                {
                    mBtnRightClick();
                    ClosePopup();
                }
            });
    }

    public void SetTitle(string title)
    {
        mText.text = title;
    }

    public void SetProgress(float max, float cur)
    {
        // The fill is the fraction cur / max, so 30 of 120 fills a quarter; a max of zero does not
        // throw, since this is float division.
        mImage.fillAmount = cur / max;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void SetProgressActive(bool active)
    {
        mImage.gameObject.SetActive(active);
        mBG.gameObject.SetActive(active);
    }

    public void ShowPopup(string title, string content, OnUpdateBtnClick left, OnUpdateBtnClick right, string leftText, string rightText)
    {
        mPopup.SetActive(true);
        // Title and content share the content text, with a newline between them.
        mPopupContent.text = title + "\n" + content;
        mBtnRightClick = right;
        mBtnLeftClick = left;
        mBtnLeftText.text = leftText;
        mBtnRightText.text = rightText;
    }

    public void ClosePopup()
    {
        mPopup.SetActive(false);
    }
}
