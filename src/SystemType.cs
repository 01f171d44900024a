namespace JalviRel
{
    /// <summary>
    /// システム種別を示す定数
    /// </summary>
    public static class SystemType
    {
        //! UF20を示す
        public const string UF20 = "UF20";

        //! UF30を示す
        public const string UF30 = "UF30";
    }
}
