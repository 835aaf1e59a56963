using System;
using System.Collections.Generic;

public delegate void Callback();
public delegate void Callback<T>(T arg1);

public interface IMessage
{
    string Name { get; }
    object Body { get; set; }
    string Type { get; set; }
}

public interface ICommand
{
    void Execute(IMessage message);
}

public interface IView
{
    void OnMessage(IMessage message);
}

/// <summary>
/// 消息中心：消息名 -> 命令类型（每次发送新建一个实例执行），以及订阅该消息的视图。
/// 子类在 InitFramework 里注册命令；没有注册的消息只发给视图，没有接收者时什么也不做。
/// </summary>
public class Facade
{
    private Dictionary<string, Type> m_Commands = new Dictionary<string, Type>();
    private Dictionary<string, List<IView>> m_Views = new Dictionary<string, List<IView>>();

    public Facade()
    {
        InitFramework();
    }

    protected virtual void InitFramework()
    {
    }

    public void RegisterCommand(string name, Type commandType)
    {
        m_Commands[name] = commandType;
    }

    public void RemoveMultiCommand(params string[] names)
    {
        foreach (string name in names)
        {
            m_Commands.Remove(name);
        }
    }

    public void RegisterViewCommand(IView view, params string[] names)
    {
        foreach (string name in names)
        {
            List<IView> views;
            if (!m_Views.TryGetValue(name, out views))
            {
                views = new List<IView>();
                m_Views.Add(name, views);
            }
            if (!views.Contains(view))
            {
                views.Add(view);
            }
        }
    }

    public void SendMessageCommand(string name, object body = null)
    {
        IMessage message = new Message(name, body);
        Type commandType;
        if (m_Commands.TryGetValue(name, out commandType))
        {
            ((ICommand)Activator.CreateInstance(commandType)).Execute(message);
        }
        List<IView> views;
        if (m_Views.TryGetValue(name, out views))
        {
            // 复制一份，视图在 OnMessage 里注销自己也不影响遍历
            foreach (IView view in views.ToArray())
            {
                view.OnMessage(message);
            }
        }
    }
}
