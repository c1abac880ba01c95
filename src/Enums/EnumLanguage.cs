namespace ezCapture.Enums
{
    /// <summary>
    /// 표시 언어 (LanguageManager 가 등록하는 네 문화권)
    /// </summary>
    public enum EnumLanguage
    {
        Korean,
        English,
        Japanese,
        ChineseTraditional,
    }
}
