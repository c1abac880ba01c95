namespace ezCapture.DataContext
{
    /// <summary>
    /// 버전별 업데이트 내역 (Global.AppVerInfo)
    /// </summary>
    public class AppVersionInfoDataContext
    {
        public string AppVer { get; set; }
        public string UpdateDate { get; set; }
        public string ProductCode { get; set; }
        public string NewPeature { get; set; }
        public string Improvements { get; set; }
        public string PrivateContent { get; set; }
    }
}
