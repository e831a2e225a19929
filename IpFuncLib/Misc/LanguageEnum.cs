namespace IpFuncLib.Misc
{
    /// <summary>
    /// The program's languages. Callers treat a negative value as "toggle": from English to
    /// Russian, from any other language to English.
    /// </summary>
    public enum LanguageEnum
    {
        English,
        Russian,
        Italian
    }
}
