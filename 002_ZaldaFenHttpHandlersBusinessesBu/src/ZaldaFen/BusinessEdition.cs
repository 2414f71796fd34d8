namespace ZaldaFen
{
    /// <summary>
    /// The business edition's trial. Program.cs checks the number of businesses every n seconds,
    /// n being the number of static int properties here.
    /// </summary>
    public static class BusinessEdition
    {
        public static bool IsBusinessEdition => true;

        public static int Tier => 1;
    }
}
