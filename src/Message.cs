/*
 * A named message that carries an optional body object and an optional type string. Both shorter
 * constructors pass on to the three-argument one, leaving missing parts null. Name is fixed at
 * construction, while Body and Type can be replaced later.
 */
using System;

public class Message : IMessage
{
    private string m_name;//消息名
    private string m_type;//消息类型，根据情况传个xml等
    private System.Object m_body;//消息内容

    public Message(string name)
        : this(name, null, null)
    {
    }

    public Message(string name, System.Object body)
        : this(name, body, null)
    {
    }

    public Message(string name, System.Object body, string type)
    {
        this.m_name = name;
        this.m_body = body;
        this.m_type = type;
    }

    /// <summary>
    /// Missing parts print as "null"; for example, new Message("StartUp") gives "Notification Name:
    /// StartUp\nBody:null\nType:null".
    /// </summary>
    public override string ToString()
    {
        string msg = "Notification Name: " + Name;
        msg += "\nBody:" + ((Body == null) ? "null" : Body.ToString());
        msg += "\nType:" + ((Type == null) ? "null" : Type);
        return msg;
    }

    #region Getter/Setter Methods
    /// <summary>
    /// 获取消息名
    /// </summary>
    public virtual string Name
    {
        get { return m_name; }
    }

    /// <summary>
    /// 获取或设置消息内容
    /// </summary>
    public virtual System.Object Body
    {
        get { return this.m_body; }
        set { this.m_body = value; }
    }

    /// <summary>
    /// 获取或设置消息类型
    /// </summary>
    public virtual string Type
    {
        get { return m_type; }
        set { m_type = value; }
    }
    #endregion
}
