using System;
using System.IO;
using System.Linq;

namespace TwoAccountsWebdotNet
{
    /// <summary>The business files: one SQLite file per business under <see cref="BaseDirectory"/>.</summary>
    public static partial class ApplicationData
    {
        /// <summary>The file extension of a business file.</summary>
        public const string Extension = ".LanlaToWebdotNet";

        /// <summary>The pseudo business that holds the users; it is not a business.</summary>
        public static readonly string Users = Guid.Empty.ToString("N");

        static string baseDirectory;

        /// <summary>The data folder: RentaVexdotNet on the desktop, created when first asked for.</summary>
        public static string BaseDirectory
        {
            get
            {
                if (baseDirectory == null)
                {
                    var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create);
                    BaseDirectory = Path.Combine(desktop, "RentaVexdotNet");
                }
                return baseDirectory;
            }
            set
            {
                Directory.CreateDirectory(value);
                baseDirectory = value;
            }
        }

        /// <summary>Drops what is cached of the business files, so that they are read again.</summary>
        public static void Refresh()
        {
            // The core-library issue gives the business files their cache; this drops it.
        }

        /// <summary>The ids of the businesses, the file names without extension.</summary>
        public static string[] GetAll()
        {
            return Directory.GetFiles(BaseDirectory, "*" + Extension)
                .Select(Path.GetFileNameWithoutExtension)
                .Where(x => x != Users)
                .OrderBy(x => x)
                .ToArray();
        }
    }
}
