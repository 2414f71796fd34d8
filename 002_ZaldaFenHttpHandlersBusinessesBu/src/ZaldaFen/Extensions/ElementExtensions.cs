using HttpFramework.Html;

namespace ZaldaFen.Extensions
{
    public static class ElementExtensions
    {
        /// <summary>Writes the content of an open element with <paramref name="action"/>, then its end tag.</summary>
        public static void Use(this Element element, Action action)
        {
            using (element) action();
        }
    }
}
