/*
 * Fills the Text on its own GameObject, or the TextMeshPro if there is no Text, with the string
 * for langueID. Depending on tableType, the string comes from the Lua setters or from
 * Main.GetLanguageString. Awake and Start each try once, and if the modules they need are not
 * ready, a coroutine waits for them. The init flag keeps the text from being set twice. Static
 * helpers convert between LanguageType and its two-letter codes.
 */
using System.Collections;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
public class LanguageSetting : MonoBehaviour
{
    public int langueID = 0;
    public TableType tableType = TableType.Conf_LanguageByCH;

    private Text m_Text;
    private TextMeshPro m_TextMesh;
    private bool init;

    // Use this for initialization
    // ReSharper disable once UnusedMember.Local
    void Awake()
    {
        m_Text = gameObject.GetComponent<Text>();

        if (m_Text == null)
        {
            m_TextMesh = gameObject.GetComponent<TextMeshPro>();
        }

        if (IsModuleLoaded())
        {
            SetText();
            init = true;
        }
    }
	
    // ReSharper disable once UnusedMember.Local
    void Start()
    {
        if (init)
            return;

        if (IsModuleLoaded())
        {
            SetText();
            init = true;
        }
        else
            StartCoroutine(WaitUntilMainInit());
    }

    /// <summary>
    /// WaitUntil checks IsModuleLoaded again every frame, so the text is set on the first frame in
    /// which the modules exist.
    /// </summary>
    IEnumerator WaitUntilMainInit()
    {
        yield return new WaitUntil(() => IsModuleLoaded());
        SetText();
        init = true;
    }

    public void SetText()
    {
        // Text wins over TextMeshPro, which matches the lookup order in Awake.
        Object target = m_Text == null ? m_TextMesh as Object : m_Text as Object;

        switch (tableType)
        {
            case TableType.Conf_LanguageByCH:
                Main.Instance.m_LuaGame.SetStringByCH.Call(target, langueID);
                break;
            case TableType.Conf_LanguageByCX:
                Main.Instance.m_LuaGame.SetStringByCX.Call(target, langueID);
                break;
            // The string is read straight from Main, so this case needs no Lua state.
            case TableType.Conf_LanguageBeforeInit:
                if (m_Text != null)
                    m_Text.text = Main.Instance.GetLanguageString(langueID);
                else
                    m_TextMesh.text = Main.Instance.GetLanguageString(langueID);
                break;
        }
    }

    bool IsModuleLoaded()
    {
        if(Main.Instance == null)
            return false;

        // Only the Lua-backed tables need m_LuaGame. Conf_LanguageBeforeInit is ready as soon as
        // Main.Instance exists.
        if (tableType == TableType.Conf_LanguageByCH || tableType == TableType.Conf_LanguageByCX)
        {
            if (Main.Instance.m_LuaGame == null)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Differs from SetText in four ways: it always passes the Text component and never a
    /// TextMeshPro, it skips a setter that is missing instead of calling it, it does nothing for
    /// Conf_LanguageBeforeInit, and it expects Main.Instance to exist.
    /// </summary>
    public void SendLanguageIdToLua()
    {
        m_Text = GetComponent<Text>();
        switch (tableType)
        {
            case TableType.Conf_LanguageByCH:
                if (Main.Instance.m_LuaGame != null && Main.Instance.m_LuaGame.SetStringByCH != null)
                {
                    Main.Instance.m_LuaGame.SetStringByCH.Call(
                        m_Text, langueID);
                }
                
                break;
            case TableType.Conf_LanguageByCX:
                if (Main.Instance.m_LuaGame != null && Main.Instance.m_LuaGame.SetStringByCX != null)
                {
                    Main.Instance.m_LuaGame.SetStringByCX.Call(
                        m_Text, langueID);
                }              
                break;
        }
    }

    public static string GetLanguageTypeStr(LanguageType type)
    {
        switch (type)
        {
            case LanguageType.CH:
                return "CH";
            case LanguageType.TW:
                return "TW";
            case LanguageType.EN:
                return "EN";
            case LanguageType.JP:
                return "JP";
            case LanguageType.XM:
                return "XM";
            default:
                return "CH";
        }
    }

    /// <summary>
    /// The inverse of GetLanguageTypeStr. Matching is case-sensitive, so "en" or any unknown code
    /// returns LanguageType.CH.
    /// </summary>
    public static LanguageType GetLanguageTypeByStr(string type)
    {
        switch (type)
        {
            case "CH":
                return LanguageType.CH;
            case "TW":
                return LanguageType.TW;
            case "EN":
                return LanguageType.EN;
            case "JP":
                return LanguageType.JP;
            case "XM":
                return LanguageType.XM;
            default:
                return LanguageType.CH;
        }
    }
}
