namespace ZaldaFen
{
    /// <summary>Whether the program is sold under another name; not this build. A white-label build names its backups .bak.</summary>
    public static class Whitelabel
    {
        public static bool IsEnabled => false;
    }
}
