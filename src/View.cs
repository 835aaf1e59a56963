/// <summary>
/// A view component that ignores messages unless a subclass overrides OnMessage.
/// </summary>
public class View : Base, IView
{

    public View() { }
    public virtual void OnMessage(IMessage message) { }
}
