/*
 * Maps each EnumLanguage to a culture name; Korean and any value outside the three other named
 * members fall to the default arm, ko-KR.
 */
namespace ezCapture.Enums.Extensions
{
    public static class EnumLanguageExtensions
    {
        /// <summary>
        /// LanguageManager 가 리소스를 등록한 문화권 이름
        /// </summary>
        public static string ToLocaleCode(this EnumLanguage language)
        {
            return language switch
            {
                EnumLanguage.English => "en-US",
                EnumLanguage.Japanese => "ja-JP",
                EnumLanguage.ChineseTraditional => "zh-TW",
                _ => "ko-KR",
            };
        }
    }
}
