//控制器Command
public class ControllerCommand : ICommand
{
    public ControllerCommand() { }

    /// <summary>
    /// Does nothing here; subclasses override it to handle the message.
    /// </summary>
    public virtual void Execute(IMessage message) 
    {
    }
}
