public partial class DelegateFactory
{
	/// <summary>
	/// One static field per delegate type; none of them is assigned here, so each holds null until
	/// something sets it. TweenCallback takes no arguments and returns nothing.
	/// </summary>
	static DG.Tweening.TweenCallback tweenCallback;
	/// <summary>
	/// The DOGetter/DOSetter fields come in pairs, one pair per value type from float through
	/// RectOffset. In DOTween, the getter reads the current value and the setter writes each new
	/// value while a tween runs.
	/// </summary>
	static DG.Tweening.Core.DOGetter<float> floatGetter;
	static DG.Tweening.Core.DOSetter<float> floatSetter;
	static DG.Tweening.Core.DOGetter<double> doubleGetter;
	static DG.Tweening.Core.DOSetter<double> doubleSetter;
	static DG.Tweening.Core.DOGetter<int> intGetter;
	static DG.Tweening.Core.DOSetter<int> intSetter;
	static DG.Tweening.Core.DOGetter<uint> uintGetter;
	static DG.Tweening.Core.DOSetter<uint> uintSetter;
	static DG.Tweening.Core.DOGetter<long> longGetter;
	static DG.Tweening.Core.DOSetter<long> longSetter;
	static DG.Tweening.Core.DOGetter<ulong> ulongGetter;
	static DG.Tweening.Core.DOSetter<ulong> ulongSetter;
	static DG.Tweening.Core.DOGetter<string> stringGetter;
	static DG.Tweening.Core.DOSetter<string> stringSetter;
	/// <summary>
	/// The Unity value types (Vector2, Vector3, Vector4, Quaternion, Color, Rect) have the same
	/// getter/setter pairing as the numeric and string fields above.
	/// </summary>
	static DG.Tweening.Core.DOGetter<UnityEngine.Vector2> vector2Getter;
	static DG.Tweening.Core.DOSetter<UnityEngine.Vector2> vector2Setter;
	static DG.Tweening.Core.DOGetter<UnityEngine.Vector3> vector3Getter;
	static DG.Tweening.Core.DOSetter<UnityEngine.Vector3> vector3Setter;
	static DG.Tweening.Core.DOGetter<UnityEngine.Vector4> vector4Getter;
	static DG.Tweening.Core.DOSetter<UnityEngine.Vector4> vector4Setter;
	static DG.Tweening.Core.DOGetter<UnityEngine.Quaternion> quaternionGetter;
	static DG.Tweening.Core.DOSetter<UnityEngine.Quaternion> quaternionSetter;
	static DG.Tweening.Core.DOGetter<UnityEngine.Color> colorGetter;
	static DG.Tweening.Core.DOSetter<UnityEngine.Color> colorSetter;
	static DG.Tweening.Core.DOGetter<UnityEngine.Rect> rectGetter;
	static DG.Tweening.Core.DOSetter<UnityEngine.Rect> rectSetter;
	static DG.Tweening.Core.DOGetter<UnityEngine.RectOffset> rectOffsetGetter;
	static DG.Tweening.Core.DOSetter<UnityEngine.RectOffset> rectOffsetSetter;
	/// <summary>
	/// From here on the fields are callback delegate types from UnityEngine, System and the
	/// program's own classes, not getter/setter pairs.
	/// </summary>
	static UnityEngine.RectTransform.ReapplyDrivenProperties reapplyDrivenProperties;
	static UnityEngine.Camera.CameraCallback cameraCallback;
	/// <summary>
	/// PCMReaderCallback receives a float array to fill with audio samples. PCMSetPositionCallback
	/// receives the new sample position.
	/// </summary>
	static UnityEngine.AudioClip.PCMReaderCallback pcmReaderCallback;
	static UnityEngine.AudioClip.PCMSetPositionCallback pcmSetPositionCallback;
	static UnityEngine.Events.UnityAction unityAction;
	static System.Action<UnityEngine.AsyncOperation> asyncOperationAction;
	static UnityEngine.Font.FontTextureRebuildCallback fontTextureRebuildCallback;
	static System.Action<UnityEngine.Font> fontAction;
	/// <summary>
	/// The fields typed by EventTriggerListener, Callback, Gesture and EmojiText use delegate types
	/// declared in the program itself.
	/// </summary>
	static EventTriggerListener.VoidDelegate voidDelegate;
	static EventTriggerListener.VectorDelegate vectorDelegate;
	static Callback callback;
	static Callback<bool> boolCallback;
	static System.Action<NotiData> notiDataAction;
	static System.Action action;
	static System.Action<UnityEngine.Object[]> objectArrayAction;
	static Gesture.EventHandler gestureEventHandler;
	static UnityEngine.UI.InputField.OnValidateInput onValidateInput;
	static UnityEngine.Canvas.WillRenderCanvases willRenderCanvases;
	static EmojiText.VoidOnHrefClick voidOnHrefClick;
	static cn.sharesdk.unity3d.ShareSDK.EventHandler shareEventHandler;
	/// <summary>
	/// The Application callback fields cover low-memory notice, advertising-id results and log
	/// messages. LogCallback receives the message, the stack trace and the log type.
	/// </summary>
	static UnityEngine.Application.LowMemoryCallback lowMemoryCallback;
	static UnityEngine.Application.AdvertisingIdentifierCallback advertisingIdentifierCallback;
	static UnityEngine.Application.LogCallback logCallback;
	/// <summary>
	/// The QAV fields hold one delegate type each for room enter/exit/disconnect, endpoint and
	/// room-type changes, audio routing, and the record, upload, download, play and speech-to-text
	/// completions.
	/// </summary>
	static TencentMobileGaming.QAVEnterRoomComplete enterRoomComplete;
	static TencentMobileGaming.QAVExitRoomComplete exitRoomComplete;
	static TencentMobileGaming.QAVRoomDisconnect roomDisconnect;
	static TencentMobileGaming.QAVEndpointsUpdateInfo endpointsUpdateInfo;
	static TencentMobileGaming.QAVOnRoomTypeChangedEvent roomTypeChangedEvent;
	static TencentMobileGaming.QAVAudioRouteChangeCallback audioRouteChangeCallback;
	static TencentMobileGaming.QAVRecordFileCompleteCallback recordFileCompleteCallback;
	static TencentMobileGaming.QAVUploadFileCompleteCallback uploadFileCompleteCallback;
	static TencentMobileGaming.QAVDownloadFileCompleteCallback downloadFileCompleteCallback;
	static TencentMobileGaming.QAVPlayFileCompleteCallback playFileCompleteCallback;
	static TencentMobileGaming.QAVSpeechToTextCallback speechToTextCallback;
	/// <summary>
	/// Init does no work of its own. Any setup it causes, and any order that setup needs, comes
	/// from Register.
	/// </summary>
	public static void Init()
	{
		Register();
	}
}
