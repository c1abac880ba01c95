namespace ezCapture.DataContext
{
    /// <summary>
    /// 다시 알리지 않을 안내의 플래그 (RemindFlagHelper 가 LocalPaths.RemindFlagsPath 에 저장).
    /// 지금은 아무 코드도 플래그를 읽거나 쓰지 않아 멤버가 없습니다.
    /// </summary>
    public class RemindFlagModel
    {
    }
}
