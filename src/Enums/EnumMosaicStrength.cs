namespace ezCapture.Enums
{
    /// <summary>
    /// 모자이크 강도
    /// </summary>
    public enum EnumMosaicStrength
    {
        Weak,
        Medium,
        Strong,
    }
}
