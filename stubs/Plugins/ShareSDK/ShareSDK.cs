// Stand-in for the ShareSDK Unity plug-in: only the event delegate the project declares a field of.
namespace cn.sharesdk.unity3d
{
    public class ShareSDK
    {
        public delegate void EventHandler(int reqID, int state, int type, System.Collections.Hashtable data);
    }
}
