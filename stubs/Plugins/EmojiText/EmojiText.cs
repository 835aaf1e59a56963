// Stand-in for the EmojiText UI component: only its link-click delegate, which the project declares a field of.
public class EmojiText
{
    public delegate void VoidOnHrefClick(string href);
}
