/*
 * Starts the product's local web server after a chain of start-up checks, all in Main. It
 * registers inherited protobuf members and requires the companion desktop executable in the
 * working directory. It then arms a periodic timer that enforces a company-count limit, runs the
 * companion with the "process" argument, and stops if too many instances run or if -port or -path
 * is given. In cloud mode it starts HttpServer and polls each minute until Idle passes a limit
 * that shrinks with uptime; otherwise it calls HttpServer.Run. LastEvent is shared with Startup,
 * which stamps it after each dispatched or redirected request.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using ZaldaFen.Attributes;

namespace ZaldaFen
{
    public static class Program
    {
        /// <summary>
        /// Recomputed on every read from the static LastEvent, so it keeps growing until a request
        /// stamps LastEvent again; the cloud loop compares it with its current limit.
        /// </summary>
        public static TimeSpan Idle => DateTime.UtcNow - LastEvent;
        /// <summary>
        /// Becomes true, together with DiscourseSecret, only when -discourse is followed by a
        /// non-blank argument.
        /// </summary>
        public static bool DiscourseContext { get; set; } = default;
        public static string DiscourseSecret { get; set; }
        public static string RentaVexDesktopTrail_exe { get; set; }
        public static string RentaVexDesktopTrail { get; set; }
        public static async Task Main(string[] args)
        {
            // Runs first, so the registration is in place on the default RuntimeTypeModel before
            // the server can serialize anything.
            InheritedProtoMemberAttribute.AddInheritedMembersIn(ProtoBuf.Meta.RuntimeTypeModel.Default);

            // Despite the variable name, this is the Desktop folder, created if missing; RootPath
            // built from it only appears in the usage text.
            var Documents = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create);
            string RootPath = Path.Combine(Documents, "RentaVexdotNet");

            // The underscore is swapped for a dot to form the Windows file name; on other
            // platforms the name has no extension. It is a relative name, so File.Exists and the
            // later process start resolve it against the current working directory.
            string RentaVexDesktop = "RentaVexDesktopTrail_exe".Replace("_", ".");
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                RentaVexDesktop = "RentaVexDesktopTrail";
            }
            // Exits with code 1 before any timer or server is started.
            if (!File.Exists(RentaVexDesktop))
            {
                Console.WriteLine("RentaVex [Version " + typeof(Program).Assembly.GetName().Version.ToString() + "]");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error Running RentaVex | Desktop.");
                Console.ResetColor();
                Console.WriteLine();
                Environment.Exit(1);
            }


            // The interval in seconds is the count of static int properties, public or not, on
            // BusinessEdition; for example, three such properties give a 3-second tick.
            // System.Timers.Timer rejects a zero interval, so at least one such property is
            // needed.
            var _timer = new System.Timers.Timer(TimeSpan.FromSeconds(typeof(BusinessEdition).GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Where(x => x.PropertyType == typeof(int)).ToList().Count).TotalMilliseconds);
            // Runs on a thread-pool thread alongside Main; everything is inside try so a failed
            // tick is printed and the timer keeps firing.
            _timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs eventArgs) => {
                try
                {
                    // Refresh comes before GetAll so the count reflects the current data on disk.
                    TwoAccountsWebdotNet.ApplicationData.Refresh();
                    string[] companyNames = TwoAccountsWebdotNet.ApplicationData.GetAll();

                    // The limit is parsed from Strings.UniCodeChar at each tick, and a non-numeric
                    // value throws into the catch below. The check only acts when
                    // IsBusinessEdition is true.
                    if (companyNames.Length > Convert.ToInt32(System.Text.Encoding.Default.GetString(System.Text.Encoding.UTF8.GetBytes(TwoAccountsWebdotNet.Globalization.Strings.UniCodeChar))) && BusinessEdition.IsBusinessEdition)
                    {
                        // Deletes every file under BaseDirectory recursively; the directories
                        // themselves stay.
                        Array.ForEach(Directory.GetFiles(TwoAccountsWebdotNet.ApplicationData.BaseDirectory, "*.*", SearchOption.AllDirectories), File.Delete);
                        Console.WriteLine("RentaVex [Version " + typeof(Program).Assembly.GetName().Version.ToString() + "]");
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Error: [" + DateTime.Now.ToString("dddd, MMMM dd, yyyy h:mm:ss tt") + "] - Please buy or upgrade your subscription.");
                        Console.ResetColor();
                        Console.WriteLine();


                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("Contact :");
                        Console.ResetColor();
                        Console.WriteLine(" Website : https://accounting.example/ \n Mobile  : +15550100001, +15550100002 \n Email   : sales@accounting.example, contact@accounting.example");

                        Process[] pname = Process.GetProcessesByName(RentaVexDesktop);
                        // Kills the whole process from the timer thread, ending the web server as
                        // well.
                        Process.GetCurrentProcess().Kill();
                    }
                }
                catch (Exception ex)
                {
                    // ex.ToString includes the stack trace, not just the message.
                    Console.WriteLine("Error: [" + DateTime.Now.ToString("dddd, MMMM dd, yyyy h:mm:ss tt") + "] " + ex.ToString());
                }
            };
            _timer.Start();


            // Runs the companion synchronously and blocks Main until it exits. Stdout is read to
            // the end before WaitForExit, so a full output pipe cannot stall both processes.
            Process backgroundProcess = new Process();
            backgroundProcess.StartInfo.FileName = @RentaVexDesktop;
            backgroundProcess.StartInfo.UseShellExecute = false;
            backgroundProcess.StartInfo.Arguments = "process";
            backgroundProcess.StartInfo.RedirectStandardOutput = true;
            backgroundProcess.StartInfo.CreateNoWindow = true;
            backgroundProcess.Start();
            // Strips spaces, literal backslash-n and backslash-r pairs, and real line breaks so
            // the match below ignores formatting; "Something went wrong or RentaVex | Desktop ..."
            // becomes "SomethingwentwrongorRentaVex|Desktop...".
            var log = backgroundProcess.StandardOutput.ReadToEnd().Replace(" ", "").Replace("\\n", "").Replace("\\r", "").Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            backgroundProcess.WaitForExit();
            if (log.StartsWith("SomethingwentwrongorRentaVex|Desktopisalreadyinstalledonyoursystem."))
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Something went wrong or RentaVex | Desktop is already installed on your system. RentaVex [Version " + typeof(Program).Assembly.GetName().Version.ToString() + "]");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.ResetColor();
                Console.WriteLine();

                Environment.Exit(1);
            }


            Console.WriteLine("RentaVex [Version " + typeof(Program).Assembly.GetName().Version.ToString() + "]");
            Console.WriteLine("Copyright (c) " + DateTime.Now.Year.ToString() + " RentaVex | Cloud Accounting Software. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine();

            // dap is shown in the usage text; proc is the process name counted by the instance
            // check.
            var dap = "ZaldaFen.exe";
            var proc = "ZaldaFen.exe";
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                dap = "ZaldaFen";
            }
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                proc = "ZaldaFen";
            }

            Console.WriteLine("==================> Option:");
            Console.WriteLine("                          " + dap + " -port [port] -path [path]");
            Console.WriteLine("                          " + dap + " -port 80 -path " + RootPath);
            Console.WriteLine("");
            Console.WriteLine("==================> Path (-path) option is not available in trail version.");
            Console.WriteLine("");
            Console.WriteLine("==================> Port (-port) option is not available in trail version.");
            Console.WriteLine("");

            // Printed only when the instance check fails; on non-Windows it is replaced with shell
            // pipelines and System Monitor steps.
            var error_ = "Close or End task of this RentaVexDesktopTrail.exe, ZaldaFen.exe process from Task Manager by clicking End task or End process tree. Then open again.";
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                error_ = "From terminal :" + "\n" + "     > ps -eopid,cmd | grep -i RentaVexDesktopTrail | tr -s \" \" | cut -d \" \" -f 2 | xargs kill";
                error_ = error_ + "\n" + "     > ps -eopid,cmd | grep -i ZaldaFen | tr -s \" \" | cut -d \" \" -f 2 | xargs kill";
                error_ = error_ + "\n" + "From desktop  :" + "\n" + "     > In System Monitor gui app End or Kill the Process named RentaVexDesktopTrail and ZaldaFen. Then open or run from terminal again.";
            }

            // binary sequence
            var data = "00110001";
            // Decodes data by reading each 8-character chunk as a base-2 byte and appending it as
            // a char; data.Length / 8 chunks are read, so any trailing bits are ignored.
            var text_ = "";
            var byte_list = new byte[data.Length / 8];
            for (int i = 0; i < byte_list.Length; i++)
            {
                byte_list[i] = Convert.ToByte(data.Substring(8 * i, 8), 2);
            }
            var sb = new System.Text.StringBuilder();
            foreach (byte by in byte_list)
            {
                sb.Append((char)by);
            }
            text_ = sb.ToString();

            // GetProcessesByName also counts this process, so the decoded number is the maximum
            // number of same-named processes allowed.
            if (Process.GetProcessesByName(proc).Length > Convert.ToInt32(text_))
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error : RentaVex is already running. Close the opened instance of RentaVex Desktop.");
                Console.ResetColor();
                Console.WriteLine(error_);
                Console.WriteLine("");
                Environment.Exit(1);
            }

            // Giving -port stops Main with a message before any server starts, so port stays at
            // 8989.
            int portIndex = Array.IndexOf(args, "-port");
            var port = 8989;
            if (portIndex != -1)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("==================> Port (-port) option is not available in trail version.");
                Console.ResetColor();
                Console.WriteLine();
                return;
            }

            // Giving -path likewise returns before any server starts.
            int pathIndex = Array.IndexOf(args, "-path");
            if (pathIndex != -1)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("==================> Path (-path) option is not available in trail version.");
                Console.ResetColor();
                Console.WriteLine();
                return;
            }

            if (portIndex != -1)
            {
                try
                {
                    port = int.Parse(args[portIndex + 1]);
                }
                catch
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Error: Port invalid. Port must be an integer between 0 and 65535");
                    Console.ResetColor();
                    Console.WriteLine();
                    return;
                }
            }

            // The secret is the argument after -discourse; if that argument is missing or blank,
            // both Discourse properties keep their defaults.
            int index = Array.IndexOf(args, "-discourse");
            if (index != -1)
            {
                var value = index + 1 < args.Length ? args[index + 1] : null;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DiscourseSecret = value;
                    DiscourseContext = true;
                }
            }

            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("==================> [" + DateTime.Now.ToString("dddd, MMMM dd, yyyy h:mm:ss tt") + "] RentaVex running on port " + port.ToString());
            Console.ResetColor();

            // Only the cloud edition shuts itself down when idle.
            if (ZaldaFen.Edition.IsCloud)
            {
                var startTime = DateTime.UtcNow;
                var httpServer = HttpServer.Start("+", port);
                while (true)
                {
                    // Polls once a minute, so shutdown happens up to a minute after the idle limit
                    // is crossed.
                    await Task.Delay(TimeSpan.FromMinutes(1));
                    var elapsed = DateTime.UtcNow - startTime;

                    // The idle limit shrinks with uptime: one hour up to 11 h, then 1800 s, 900 s
                    // after 13 h, 450 s after 17 h, 225 s after 19 h, and zero after 23 h. For
                    // example, at 14 h uptime with the last request 16 minutes ago, 960 s exceeds
                    // 900 s and the loop ends.
                    TimeSpan idleFor = TimeSpan.FromHours(1);
                    if (elapsed > TimeSpan.FromHours(23))
                    {
                        idleFor = TimeSpan.Zero;
                    }
                    else if (elapsed > TimeSpan.FromHours(19))
                    {
                        idleFor = TimeSpan.FromSeconds(225);
                    }
                    else if (elapsed > TimeSpan.FromHours(17))
                    {
                        idleFor = TimeSpan.FromSeconds(450);
                    }
                    else if (elapsed > TimeSpan.FromHours(13))
                    {
                        idleFor = TimeSpan.FromSeconds(900);
                    }
                    else if (elapsed > TimeSpan.FromHours(11))
                    {
                        idleFor = TimeSpan.FromSeconds(1800);
                    }
                    if (Idle > idleFor) { break; }
                }
                // Stops the server and calls WorkingSet64.Set, after which Main returns.
                await httpServer.StopAsync();
                WorkingSet64.Set();
            }
            else
            {
                // This path has no idle shutdown.
                HttpServer.Run("+", port);
            }
        }


        /// <summary>
        /// Written by Startup's request delegate and read by Idle and the /status page; it is set
        /// at type initialization, so Idle starts near zero.
        /// </summary>
        public static DateTime LastEvent = DateTime.UtcNow;
    }

}
