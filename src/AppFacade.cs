/// <summary>
/// 应用视图模块：单一例模式，处理程序启动优化项
/// </summary>
public class AppFacade : Facade
{
    /// <summary>
    /// The single shared instance, left null until the first read of Instance.
    /// </summary>
    private static AppFacade _instance;
    /// <summary>
    /// Created on the first read of this property; each later read returns that same object.
    /// </summary>
    public static AppFacade Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AppFacade();
            }
            return _instance;
        }
    }

    protected override void InitFramework()
    {
        base.InitFramework();
    }

    /// <summary>
    /// 启动框架
    /// </summary>
    public void StartUp() 
    {
        // Sends the StartUp message with no body, then passes that same name to
        // RemoveMultiCommand.
        SendMessageCommand("StartUp", null);
        RemoveMultiCommand(new string[] { "StartUp" });
    }
}
