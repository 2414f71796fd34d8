namespace ZaldaFen
{
    /// <summary>Which build this is: the desktop build, not the cloud service.</summary>
    public static class Edition
    {
        public static bool IsDesktop => true;

        public static bool IsCloud => false;
    }
}
