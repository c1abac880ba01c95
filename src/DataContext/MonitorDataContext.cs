namespace ezCapture.DataContext
{
    /// <summary>
    /// 모니터 정보 (UtilMng.GetMonitorsWithScaling)
    /// </summary>
    public class MonitorDataContext
    {
        public System.Windows.Forms.Screen Screen { get; set; }

        /// <summary>
        /// 모니터 영역 (물리 픽셀)
        /// </summary>
        public System.Drawing.Rectangle Bounds { get; set; }

        public bool IsPrimary { get; set; }

        /// <summary>
        /// 배율 (DPI / 96, 예: 125% = 1.25)
        /// </summary>
        public double ScaleFactor { get; set; }
    }
}
