using ezCapture.Enums;

namespace ezCapture.DataContext
{
    /// <summary>
    /// 편집창 도구의 저장된 설정 (색은 "#AARRGGBB" 문자열). SettingModel 과 함께 JSON 으로 저장됩니다.
    /// </summary>
    public class ToolPreferencesDataContext
    {
        public string PenColor { get; set; }
        public double PenThickness { get; set; }
        public float PenOpacity { get; set; }

        public string SquareColor { get; set; }
        public double SquareThickness { get; set; }
        public float SquareOpacity { get; set; }

        public string CircleColor { get; set; }
        public double CircleThickness { get; set; }
        public float CircleOpacity { get; set; }

        public double MosaicThickness { get; set; }
        public EnumMosaicStrength MosaicStrength { get; set; }

        public static ToolPreferencesDataContext CreateDefault()
        {
            return new ToolPreferencesDataContext
            {
                PenColor = "#FFFF0000",
                PenThickness = 3,
                PenOpacity = 1,
                SquareColor = "#FFFF0000",
                SquareThickness = 3,
                SquareOpacity = 1,
                CircleColor = "#FFFF0000",
                CircleThickness = 3,
                CircleOpacity = 1,
                MosaicThickness = 20,
                MosaicStrength = EnumMosaicStrength.Medium,
            };
        }
    }
}
