namespace LuaFramework
{
    /// <summary>
    /// Language.txt 的列顺序与此声明顺序一致（第 0 列是 id）
    /// </summary>
    public enum LanguageType
    {
        CH = 1,
        TW = 2,
        EN = 3,
        JP = 4,
        XM = 5,
    }

    public enum TableType
    {
        Conf_LanguageByCH,
        Conf_LanguageByCX,
        Conf_LanguageBeforeInit,
    }

    public enum emHUDValueType
    {
        emHUDValueType_None,
        emHUDValueType_Restore,
        emHUDValueType_NormalDamage,
        emHUDValueType_BuffValue,
        emHUDValueType_Crit,
        emHUDValueType_Others,
        emHUDValueType_Max,
    }

    public enum EnSDKType
    {
        None,
    }

    public enum enSDKOperateType
    {
        enOperateType_Launch,
        enOperateType_InstallStart,
        enOperateType_InstallFinish,
    }
}
