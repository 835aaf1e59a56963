// Stand-in for the Tencent GME (voice) SDK: only the callback delegates the project declares fields of.
namespace TencentMobileGaming
{
    public delegate void QAVEnterRoomComplete(int result, string errInfo);
    public delegate void QAVExitRoomComplete();
    public delegate void QAVRoomDisconnect(int result, string errInfo);
    public delegate void QAVEndpointsUpdateInfo(int eventID, int count, string[] openIdList);
    public delegate void QAVOnRoomTypeChangedEvent(int result, int newRoomType);
    public delegate void QAVAudioRouteChangeCallback(int route);
    public delegate void QAVRecordFileCompleteCallback(int code, string filePath);
    public delegate void QAVUploadFileCompleteCallback(int code, string filePath, string fileID);
    public delegate void QAVDownloadFileCompleteCallback(int code, string filePath, string fileID);
    public delegate void QAVPlayFileCompleteCallback(int code, string filePath);
    public delegate void QAVSpeechToTextCallback(int code, string fileID, string result);
}
