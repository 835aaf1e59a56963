/*
 * Drives the update and startup screen: progress bar, status texts, version labels, a prompt
 * dialog and a notice panel. Awake finds child objects by fixed paths, hides the panels and wires
 * the dialog buttons. Other code then calls the public methods through the static Instance. Each
 * prompt or notice stores a callback that runs when its button is clicked, after the panel is
 * hidden.
 */
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;

public class UpdateView : MonoBehaviour
{
    //文本
    private Text miaoshu;
    /// <summary>
    /// Status text that the progress methods update.
    /// </summary>
    private Text neirong;
    //滚动条
    private Slider jindu;
    /// <summary>
    /// Background of the progress bar, always shown and hidden together with the bar.
    /// </summary>
    private GameObject jinduback;

    //提示框
    private Transform tishiKuang;

    //通告
    private Transform notice;
    /// <summary>
    /// Callback for the single-button prompt; it stays set until a later ShowTooltip replaces it.
    /// </summary>
    private Callback m_TooltipCallBack;
    private Callback m_TooltipOKCallBack;
    private Callback m_TooltipCancelCallBack;
    /// <summary>
    /// Receives the notice's toggle state when the notice is closed.
    /// </summary>
    private Callback<bool> m_NoticeCallBack;


    public static UpdateView Instance { get; set; }

    private void Awake()
    {
        // Only the first instance becomes Instance, but every instance still runs InitView.
        if (Instance == null)
        {
            Instance = this;
        }
        // Every path looked up here must exist under this object; a missing child makes Find
        // return null and the next call throws.
        InitView();
    }

    void InitView()
    {
        Transform dengLuZuJian = transform.Find("DengLuZuJian");
        transform.Find("shenhe").gameObject.SetActive(false);
        tishiKuang = transform.Find("TiShiKuangView");
        tishiKuang.gameObject.SetActive(false);
        notice = transform.Find("xy_gonggao");
        notice.gameObject.SetActive(false);
        var noticeok = notice.Find("center/chuangkou/guanbi").gameObject;
        EventTriggerListener.Get(noticeok).onClick = NoticeBtnClick;
        //登录界面
        transform.Find("JinRuYouXi").gameObject.SetActive(false);
        var btnok = tishiKuang.Find("center/Button_queding").gameObject;
        EventTriggerListener.Get(btnok).onClick = ToolTipBtnClick;
        var btnok1 = tishiKuang.Find("center/Button_ok").gameObject;
        EventTriggerListener.Get(btnok1).onClick = ToolTipBtnOKClick;
        var btnCancel = tishiKuang.Find("center/Button_cancel").gameObject;
        EventTriggerListener.Get(btnCancel).onClick = ToolTipBtnCancelClick;

        //更新界面
        dengLuZuJian.gameObject.SetActive(false);
        miaoshu = transform.Find("gengxinneirong/miaoshu").GetComponent<Text>();
        neirong = transform.Find("gengxinneirong/daxiao").GetComponent<Text>();
        jindu = transform.Find("gengxinneirong/FillArea").GetComponent<Slider>();
        jinduback = transform.Find("gengxinneirong/Image").gameObject;
        transform.Find("gengxinneirong").gameObject.SetActive(false);
    }

    public void ChangeToDevelop(Callback callback)
    {
    }

    public void UpdateProgress(float cur, float max)
    {
        if (!jindu.gameObject.activeSelf)
        {
            jindu.gameObject.SetActive(true);
            jinduback.gameObject.SetActive(true);
        }
        // The ratio is capped at 1 but not floored; for example cur 150 and max 100 gives 1.5,
        // which becomes 1.
        float value = cur / max;
        if (value > 1)
        {
            value = 1;
        }
        jindu.value = value;
    }

    public void UpdateContent(string content)
    {
        if (!neirong.gameObject.activeSelf)
        {
            neirong.gameObject.SetActive(true);
        }
        neirong.text = content;
    }

    public void UpdateContentAndProgress(string content, float progress)
    {
        SetProgressState(true);
        if (!neirong.gameObject.activeSelf)
        {
            neirong.gameObject.SetActive(true);
        }
        if (progress > 1)
        {
            progress = 1;
        }
        jindu.value = progress;
        // A progress of 0.456 shows as content followed by "45.6%".
        neirong.text = content + (progress * 100).ToString("0.0") + "%";
    }

    /// <summary>
    /// 显示下载进度
    /// </summary>
    /// <param name="content"></param>
    /// <param name="progress"></param>
    public void UpdateContentAndProgressTwo(string content, float progress, int textType)
    {
        // The totals are fixed counts shown in the text, not read from the files themselves.
        const int totalCount = 324;
        const int totalCount2 = 2089;
        SetProgressState(true);
        if (!neirong.gameObject.activeSelf)
        {
            neirong.gameObject.SetActive(true);
        }
        if (progress > 1)
        {
            progress = 1;
        }
        jindu.value = progress;

        // textType 1 uses the 2089 total, any other value uses 324; with progress 0.25 they show
        // 522/2089 or 81/324.
        if (textType == 1)
        {
            neirong.text = content + (progress * 100).ToString("0.0") + "%, 解压文件 （" + (totalCount2 * progress).ToString("0") + "/" + totalCount2 + ")";
        }
        else
        {
            neirong.text = content + (progress * 100).ToString("0.0") + "%, 读取文件个数 （" + (totalCount * progress).ToString("0") + "/" + totalCount + ")";
        }

    }

    public void UpdateDescribe(string content)
    {
        miaoshu.text = content;
    }

    public void UpdateGameVersionCode(string value)
    {
        transform.Find("benbenhao/Text").GetComponent<Text>().text = value;
    }

    public void UpdateResVersionCode(string value)
    {
        // Also stores the value on Main.Instance, so Main must already exist.
        Main.Instance.ResVer = value;
        transform.Find("ziyuanhao/Text").GetComponent<Text>().text = value;
    }

    public void ShowTooltip(string title, string content, string btnstr, Callback callback)
    {
        tishiKuang.gameObject.SetActive(true);
        Transform center = tishiKuang.Find("center");
        // Single-button mode: hides OK and Cancel and shows only the confirm button.
        center.Find("Button_ok").gameObject.SetActive(false);
        center.Find("Button_cancel").gameObject.SetActive(false);
        center.Find("Button_queding").gameObject.SetActive(true);
        center.Find("Text_biaoti").GetComponent<Text>().text = title;
        center.Find("Text_tishineirong").GetComponent<Text>().text = content;
        center.Find("Button_queding/Text").GetComponent<Text>().text = btnstr;
        m_TooltipCallBack = callback;
    }
    /// <summary>
    /// Two-button mode, the reverse of ShowTooltip; each button has its own callback.
    /// </summary>
    public void ShowTooltiptwo(string title, string content, string btnstrOK, string btnstrCancel, Callback callbackOK, Callback callbackCancel)
    {
        tishiKuang.gameObject.SetActive(true);
        Transform center = tishiKuang.Find("center");
        center.Find("Button_ok").gameObject.SetActive(true);
        center.Find("Button_cancel").gameObject.SetActive(true);
        center.Find("Button_queding").gameObject.SetActive(false);
        center.Find("Text_biaoti").GetComponent<Text>().text = title;
        center.Find("Text_tishineirong").GetComponent<Text>().text = content;
        center.Find("Button_ok/Text").GetComponent<Text>().text = btnstrOK;
        center.Find("Button_cancel/Text").GetComponent<Text>().text = btnstrCancel;
        m_TooltipOKCallBack = callbackOK;
        m_TooltipCancelCallBack = callbackCancel;
    }
    public void ToolTipBtnClick(GameObject mobj)
    {
        // The panel is hidden before the callback, so a callback can open a new prompt without it
        // being hidden again.
        tishiKuang.gameObject.SetActive(false);
        if (m_TooltipCallBack != null)
        {
            m_TooltipCallBack();
        }
    }
    public void ToolTipBtnOKClick(GameObject mobj)
    {
        tishiKuang.gameObject.SetActive(false);
        if (m_TooltipOKCallBack != null)
        {
            m_TooltipOKCallBack();
        }
    }
    public void ToolTipBtnCancelClick(GameObject mobj)
    {
        tishiKuang.gameObject.SetActive(false);
        if (m_TooltipCancelCallBack != null)
        {
            m_TooltipCancelCallBack();
        }
    }
    public void HideTooltip()
    {
        tishiKuang.gameObject.SetActive(false);
    }

    public void ShowNotice(string content, Callback<bool> callback)
    {
        notice.gameObject.SetActive(true);
        notice.Find("center/chuangkou/scroll/grid/Text").GetComponent<Text>().text = content;
        m_NoticeCallBack = callback;
    }

    public void NoticeBtnClick(GameObject mobj)
    {
        notice.gameObject.SetActive(false);
        if (m_NoticeCallBack != null)
        {
            // The toggle is read only when a callback is set.
            bool toggle = notice.Find("center/chuangkou/Toggle").GetComponent<Toggle>().isOn;
            m_NoticeCallBack(toggle);
        }
    }

    public void SetContentState(bool state)
    {
        neirong.gameObject.SetActive(state);
    }

    public void SetProgressState(bool state)
    {
        jindu.gameObject.SetActive(state);
        jinduback.SetActive(state);
    }
    public void SetUpdateState(bool state)
    {
        transform.Find("gengxinneirong").gameObject.SetActive(state);
    }
    public void SetProgressAndContentState(bool state)
    {
        SetContentState(state);
        SetProgressState(state);
    }

    private void OnDestroy()
    {
        // Clears the static reference, so later calls through Instance find null.
        Instance = null;
    }
}
