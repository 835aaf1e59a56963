// Stand-in for DOTween: only the delegate types the project declares fields of, and the PathCore namespace ShakeCamera imports.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
    }
}
