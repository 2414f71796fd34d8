// Stand-in for the WrittenNumber library (outside code that no package registry serves): the options its
// callers set. Written from its callers.
namespace WrittenNumber.Models
{
    public class Option
    {
        /// <summary>The language code: "bn" writes Bengali; any other, English.</summary>
        public string Language { get; set; }
        /// <summary>The currency code. The callers write the fraction and the "only" themselves, so the words of the whole number do not depend on it.</summary>
        public string Currency { get; set; }
    }
}
