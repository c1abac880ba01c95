using ezCapture.DataContext;
using Fenravik.Core.Utils;
using System.Text.Json;

namespace ezCapture.Service;

/// <summary>
/// RemindFlag 정보 저장/로드 헬퍼
/// </summary>
public static class RemindFlagHelper
{
    /// <summary>
    /// 플래그 정보 가져오기
    /// </summary>
    /// <returns></returns>
    public static RemindFlagModel? GetRemindFlag()
    {
        // May return null, e.g. when no flag file exists yet.
        return JsonUtil.GetData<RemindFlagModel>(LocalPaths.RemindFlagsPath);
    }

    /// <summary>
    /// 플래그 정보 저장
    /// </summary>
    /// <param name="remindFlag"></param>
    public static void SaveRemindFlag(RemindFlagModel remindFlag)
    {
        JsonUtil.SaveData(LocalPaths.RemindFlagsPath, remindFlag);
    }
}
