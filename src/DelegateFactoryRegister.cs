using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LuaInterface;

public partial class DelegateFactory
{
	/// <summary>
	/// Delegate type to a creator that wraps a Lua function in a delegate of that type.
	/// </summary>
	static Dictionary<Type, Func<LuaFunction, Delegate>> dict = new Dictionary<Type, Func<LuaFunction, Delegate>>();

	public static void Register()
	{
		dict.Clear();
		Add(typeof(DG.Tweening.TweenCallback),
			typeof(DG.Tweening.Core.DOGetter<float>), typeof(DG.Tweening.Core.DOSetter<float>),
			typeof(DG.Tweening.Core.DOGetter<double>), typeof(DG.Tweening.Core.DOSetter<double>),
			typeof(DG.Tweening.Core.DOGetter<int>), typeof(DG.Tweening.Core.DOSetter<int>),
			typeof(DG.Tweening.Core.DOGetter<uint>), typeof(DG.Tweening.Core.DOSetter<uint>),
			typeof(DG.Tweening.Core.DOGetter<long>), typeof(DG.Tweening.Core.DOSetter<long>),
			typeof(DG.Tweening.Core.DOGetter<ulong>), typeof(DG.Tweening.Core.DOSetter<ulong>),
			typeof(DG.Tweening.Core.DOGetter<string>), typeof(DG.Tweening.Core.DOSetter<string>),
			typeof(DG.Tweening.Core.DOGetter<UnityEngine.Vector2>), typeof(DG.Tweening.Core.DOSetter<UnityEngine.Vector2>),
			typeof(DG.Tweening.Core.DOGetter<UnityEngine.Vector3>), typeof(DG.Tweening.Core.DOSetter<UnityEngine.Vector3>),
			typeof(DG.Tweening.Core.DOGetter<UnityEngine.Vector4>), typeof(DG.Tweening.Core.DOSetter<UnityEngine.Vector4>),
			typeof(DG.Tweening.Core.DOGetter<UnityEngine.Quaternion>), typeof(DG.Tweening.Core.DOSetter<UnityEngine.Quaternion>),
			typeof(DG.Tweening.Core.DOGetter<UnityEngine.Color>), typeof(DG.Tweening.Core.DOSetter<UnityEngine.Color>),
			typeof(DG.Tweening.Core.DOGetter<UnityEngine.Rect>), typeof(DG.Tweening.Core.DOSetter<UnityEngine.Rect>),
			typeof(DG.Tweening.Core.DOGetter<UnityEngine.RectOffset>), typeof(DG.Tweening.Core.DOSetter<UnityEngine.RectOffset>),
			typeof(UnityEngine.RectTransform.ReapplyDrivenProperties),
			typeof(UnityEngine.Camera.CameraCallback),
			typeof(UnityEngine.AudioClip.PCMReaderCallback),
			typeof(UnityEngine.AudioClip.PCMSetPositionCallback),
			typeof(UnityEngine.Events.UnityAction),
			typeof(System.Action<UnityEngine.AsyncOperation>),
			typeof(UnityEngine.Font.FontTextureRebuildCallback),
			typeof(System.Action<UnityEngine.Font>),
			typeof(EventTriggerListener.VoidDelegate),
			typeof(EventTriggerListener.VectorDelegate),
			typeof(Callback),
			typeof(Callback<bool>),
			typeof(System.Action<NotiData>),
			typeof(System.Action),
			typeof(System.Action<UnityEngine.Object[]>),
			typeof(Gesture.EventHandler),
			typeof(UnityEngine.UI.InputField.OnValidateInput),
			typeof(UnityEngine.Canvas.WillRenderCanvases),
			typeof(EmojiText.VoidOnHrefClick),
			typeof(cn.sharesdk.unity3d.ShareSDK.EventHandler),
			typeof(UnityEngine.Application.LowMemoryCallback),
			typeof(UnityEngine.Application.AdvertisingIdentifierCallback),
			typeof(UnityEngine.Application.LogCallback),
			typeof(TencentMobileGaming.QAVEnterRoomComplete),
			typeof(TencentMobileGaming.QAVExitRoomComplete),
			typeof(TencentMobileGaming.QAVRoomDisconnect),
			typeof(TencentMobileGaming.QAVEndpointsUpdateInfo),
			typeof(TencentMobileGaming.QAVOnRoomTypeChangedEvent),
			typeof(TencentMobileGaming.QAVAudioRouteChangeCallback),
			typeof(TencentMobileGaming.QAVRecordFileCompleteCallback),
			typeof(TencentMobileGaming.QAVUploadFileCompleteCallback),
			typeof(TencentMobileGaming.QAVDownloadFileCompleteCallback),
			typeof(TencentMobileGaming.QAVPlayFileCompleteCallback),
			typeof(TencentMobileGaming.QAVSpeechToTextCallback));
	}

	static void Add(params Type[] types)
	{
		foreach (Type t in types)
		{
			dict[t] = Creator(t);
		}
	}

	/// <summary>
	/// Builds func => (a, b, ...) => func.Call(a, b, ...), the first Lua result converted to the
	/// delegate's return type.
	/// </summary>
	static Func<LuaFunction, Delegate> Creator(Type t)
	{
		MethodInfo invoke = t.GetMethod("Invoke");
		ParameterExpression func = Expression.Parameter(typeof(LuaFunction), "func");
		ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
		Expression body = Expression.Call(func, typeof(LuaFunction).GetMethod("Call", new Type[] { typeof(object[]) }),
			Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
		if (invoke.ReturnType != typeof(void))
		{
			body = Expression.Call(typeof(DelegateFactory).GetMethod("Result", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(invoke.ReturnType), body);
		}
		return Expression.Lambda<Func<LuaFunction, Delegate>>(Expression.Lambda(t, body, ps), func).Compile();
	}

	static T Result<T>(object[] results)
	{
		object v = results.Length > 0 ? results[0] : null;
		return v == null ? default(T) : v is T ? (T)v : (T)Convert.ChangeType(v, typeof(T));
	}

	public static Delegate CreateDelegate(Type t, LuaFunction func)
	{
		Func<LuaFunction, Delegate> creator;
		if (!dict.TryGetValue(t, out creator))
		{
			throw new LuaException("Delegate " + t.FullName + " not register");
		}
		return func == null ? null : creator(func);
	}
}
