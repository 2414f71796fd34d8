/*
 * Builds an HTML status page with operating system details, process memory counters, and CPU and
 * RAM figures for the machine. Get reads the current process's counters directly and calls
 * GetSystemInformation. That method picks one pair of platform readers by OS check. Each reader
 * runs a command-line tool (lscpu, free, sysctl or wmic), parses its text output and stores a
 * nested dictionary under "CPU" or "RAM" in a shared result dictionary. A reader that throws
 * records its message under "CPU_Error" or "RAM_Error" instead. Byte counts pass through
 * FormatBytes before display, and the page is assembled in a StringBuilder and written once.
 */
using System.Text;
using HttpFramework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZaldaFen.HttpHandlers;

/// <summary>
/// The class holds no fields, and every helper is static, so the page is built anew on each Get.
/// </summary>
[ProtoBuf.ProtoContract]
internal sealed class Status : HttpHandler
{
    /// <summary>
    /// Returns a display name for the first matching platform, checked in the order Windows, Linux,
    /// macOS, and falls back to "Unknown".
    /// </summary>
    private static string GetOSName()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "Windows";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return "Linux";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return "macOS";
        return "Unknown";
    }

    /// <summary>
    /// Maps the platform to its family label; Linux and macOS both report "Unix".
    /// </summary>
    private static string GetOSPlatform()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "Windows NT";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return "Unix";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return "Unix";
        return "Unknown";
    }

    public static Dictionary<string, object> GetSystemInformation()
    {
        // Both keys are seeded with empty dictionaries. A reader that fails before assigning its
        // own dictionary still leaves one in place, so Get's lookups yield blank values rather
        // than finding no key. The OS checks are exclusive, so one CPU reader and one RAM reader
        // run, CPU first. On any other OS only "Error" is added.
        var result = new Dictionary<string, object>
        {
            ["CPU"] = new Dictionary<string, object>(),
            ["RAM"] = new Dictionary<string, object>()
        };

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            GetLinuxCpuInfo(result);
            GetLinuxMemoryInfo(result);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            GetMacCpuInfo(result);
            GetMacMemoryInfo(result);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            GetWindowsCpuInfo(result);
            GetWindowsMemoryInfo(result);
        }
        else
        {
            result["Error"] = "Unsupported operating system";
        }

        return result;
    }

    private static void GetLinuxCpuInfo(Dictionary<string, object> result)
    {
        try
        {
            var cpuInfo = new Dictionary<string, object>();
            float maxClockSpeed = 0;
            var coreSpeeds = new List<float>();

            // The whole output is read before WaitForExit, which keeps the child from blocking on
            // a full output pipe while the parent waits.
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "lscpu",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            string lscpu = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            var lines = lscpu.Split('\n');
            foreach (var line in lines)
            {
                // Lines are matched by prefix, and the value is the text after the first colon,
                // trimmed. "CPU(s):" is lscpu's logical CPU count. A non-numeric value there makes
                // int.Parse throw, and the whole CPU entry falls to CPU_Error.
                if (line.StartsWith("Vendor ID:"))
                {
                    cpuInfo["Manufacturer"] = line.Split(':')[1].Trim();
                }
                else if (line.StartsWith("Model name:"))
                {
                    cpuInfo["Name"] = line.Split(':')[1].Trim();
                }
                else if (line.StartsWith("CPU(s):"))
                {
                    cpuInfo["Cores"] = int.Parse(line.Split(':')[1].Trim());
                }
                else if (line.StartsWith("CPU max MHz:"))
                {
                    // TryParse leaves maxClockSpeed at 0 when the field is absent or unparsable,
                    // and 0 later means that no maximum is known.
                    float.TryParse(line.Split(':')[1].Trim(), out maxClockSpeed);
                }
            }

            // Current per-processor speeds come from the "cpu MHz" lines of /proc/cpuinfo. Any
            // read failure is swallowed, so the lscpu data is still stored.
            try
            {
                string cpuInfoFile = File.ReadAllText("/proc/cpuinfo");
                var cpuLines = cpuInfoFile.Split('\n');
                foreach (var line in cpuLines)
                {
                    if (line.StartsWith("cpu MHz") && float.TryParse(line.Split(':')[1].Trim(), out float speed))
                    {
                        coreSpeeds.Add(speed);
                    }
                }
            }
            catch { }

            // Example: speeds 2399.8 and 3100 with a max of 3500 give "2400 MHz, 3100 MHz (CPU, 2
            // cores), 3500 MHz (Max)". No speeds and no max leave "N/A". The core count here is
            // the number of "cpu MHz" lines, not the lscpu Cores value.
            string clockSpeed = "N/A";
            if (coreSpeeds.Count > 0)
            {
                string speeds = string.Join(", ", coreSpeeds.Select(s => $"{s:0} MHz"));
                int coresFound = coreSpeeds.Count;
                if (maxClockSpeed > 0)
                    clockSpeed = $"{speeds} (CPU, {coresFound} cores), {maxClockSpeed:0} MHz (Max)";
                else
                    clockSpeed = $"{speeds} (CPU, {coresFound} cores)";
            }
            else if (maxClockSpeed > 0)
            {
                clockSpeed = $"{maxClockSpeed:0} MHz (Max)";
            }

            cpuInfo["ClockSpeed"] = clockSpeed;
            result["CPU"] = cpuInfo;
        }
        catch (Exception ex)
        {
            // The message goes under a separate key, so result["CPU"] keeps the empty seed
            // dictionary and any fields parsed before the throw are dropped.
            result["CPU_Error"] = ex.Message;
        }
    }

    private static void GetLinuxMemoryInfo(Dictionary<string, object> result)
    {
        try
        {
            var memoryInfo = new Dictionary<string, object>();

            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "free",
                    Arguments = "-b", // Output in bytes
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // free -b prints a header line, then the Mem: row, whose first two numbers are total
            // and used bytes. That row is split on spaces with empty entries removed, so indexes 1
            // and 2 follow the label. If the output is shorter than this, memoryInfo is stored
            // empty and all three RAM lines render blank.
            var lines = output.Split('\n');
            if (lines.Length > 1)
            {
                var memLine = lines[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (memLine.Length >= 3)
                {
                    ulong total = ulong.Parse(memLine[1]);
                    ulong used = ulong.Parse(memLine[2]);
                    // Available is derived rather than read. Example: total 8,000,000,000 and used
                    // 3,000,000,000 give 5,000,000,000, shown as "4.66 GB".
                    ulong available = total - used;

                    memoryInfo["Total"] = FormatBytes((long)total);
                    memoryInfo["Available"] = FormatBytes((long)available);
                    memoryInfo["Used"] = FormatBytes((long)used);
                }
            }

            result["RAM"] = memoryInfo;
        }
        catch (Exception ex)
        {
            result["RAM_Error"] = ex.Message;
        }
    }

    /// <summary>
    /// sysctl -n prints only the values, one per line, in the order the names are given. Line
    /// positions therefore map to vendor, brand string and core count.
    /// </summary>
    private static void GetMacCpuInfo(Dictionary<string, object> result)
    {
        try
        {
            var cpuInfo = new Dictionary<string, object>();

            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "sysctl",
                    Arguments = "-n machdep.cpu.vendor machdep.cpu.brand_string machdep.cpu.core_count",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            var lines = output.Split('\n');
            cpuInfo["Manufacturer"] = lines.Length > 0 ? lines[0] : "Unknown";
            cpuInfo["Name"] = lines.Length > 1 ? lines[1] : "Unknown";
            // A trailing newline adds an empty final element, so the Length checks only matter for
            // truncated output. ClockSpeed is fixed at "N/A" because no speed is queried.
            cpuInfo["Cores"] = lines.Length > 2 ? int.Parse(lines[2]) : 0;

            cpuInfo["ClockSpeed"] = "N/A";

            result["CPU"] = cpuInfo;
        }
        catch (Exception ex)
        {
            result["CPU_Error"] = ex.Message;
        }
    }

    private static void GetMacMemoryInfo(Dictionary<string, object> result)
    {
        try
        {
            var memoryInfo = new Dictionary<string, object>();

            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "sysctl",
                    Arguments = "-n hw.memsize",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // ulong.Parse accepts the trailing newline, since its default integer style allows
            // trailing whitespace. hw.memsize is the total in bytes. Free and used memory are not
            // queried, so they show "N/A".
            ulong total = ulong.Parse(output);

            memoryInfo["Total"] = FormatBytes((long)total);
            memoryInfo["Available"] = "N/A";
            memoryInfo["Used"] = "N/A";

            result["RAM"] = memoryInfo;
        }
        catch (Exception ex)
        {
            result["RAM_Error"] = ex.Message;
        }
    }

    private static void GetWindowsCpuInfo(Dictionary<string, object> result)
    {
        try
        {
            var cpuInfo = new Dictionary<string, object>();

            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "wmic",
                    Arguments = "cpu get name, manufacturer, numberofcores, maxclockspeed /format:list",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            var lines = output.Split('\n');
            // /format:list yields Key=Value lines that end in a carriage return. Split('\n')
            // leaves that "\r", which Trim removes for text values and int.Parse tolerates as
            // trailing whitespace. When several processors are listed, each one's lines overwrite
            // the previous, so the last processor wins.
            foreach (var line in lines)
            {
                if (line.StartsWith("Manufacturer="))
                {
                    cpuInfo["Manufacturer"] = line.Split('=')[1].Trim();
                }
                else if (line.StartsWith("Name="))
                {
                    cpuInfo["Name"] = line.Split('=')[1].Trim();
                }
                else if (line.StartsWith("NumberOfCores="))
                {
                    cpuInfo["Cores"] = int.Parse(line.Split('=')[1]);
                }
                else if (line.StartsWith("MaxClockSpeed="))
                {
                    // The value is in MHz; for example, "MaxClockSpeed=3600" becomes "3600 MHz".
                    // Without that line no ClockSpeed key is set, and the page line is blank.
                    cpuInfo["ClockSpeed"] = $"{int.Parse(line.Split('=')[1])} MHz";
                }
            }

            result["CPU"] = cpuInfo;
        }
        catch (Exception ex)
        {
            result["CPU_Error"] = ex.Message;
        }
    }

    private static void GetWindowsMemoryInfo(Dictionary<string, object> result)
    {
        try
        {
            var memoryInfo = new Dictionary<string, object>();

            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "wmic",
                    Arguments = "OS get TotalVisibleMemorySize,FreePhysicalMemory /Value",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            var lines = output.Split('\n');
            ulong total = 0, free = 0;

            foreach (var line in lines)
            {
                if (line.StartsWith("TotalVisibleMemorySize="))
                {
                    ulong.TryParse(line.Split('=')[1], out total);
                }
                else if (line.StartsWith("FreePhysicalMemory="))
                {
                    ulong.TryParse(line.Split('=')[1], out free);
                }
            }

            // Example: TotalVisibleMemorySize=16000000 and FreePhysicalMemory=4000000 become
            // 16,384,000,000 and 4,096,000,000 bytes, with 12,288,000,000 used. These show as
            // 15.26 GB total, 3.81 GB available and 11.44 GB used. Missing lines leave both at 0,
            // giving "0.00 B" throughout.
            total *= 1024; // WMIC returns KB
            free *= 1024;
            ulong used = total - free;

            memoryInfo["Total"] = FormatBytes((long)total);
            memoryInfo["Available"] = FormatBytes((long)free);
            memoryInfo["Used"] = FormatBytes((long)used);

            result["RAM"] = memoryInfo;
        }
        catch (Exception ex)
        {
            result["RAM_Error"] = ex.Message;
        }
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the TB suffix is reached, then prints
    /// two decimals with the current culture's group separators. Example: 1536 becomes 1.5 after
    /// one division, giving "1.50 KB". 2^50 bytes stops at TB as "1,024.00 TB" in an English
    /// culture. Values under 1024, negatives included, stay in B.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] suffix = { "B", "KB", "MB", "GB", "TB" };
        int i = 0;
        double dblBytes = bytes;

        while (dblBytes >= 1024 && i < suffix.Length - 1)
        {
            dblBytes /= 1024;
            i++;
        }

        return $"{dblBytes:N2} {suffix[i]}";
    }

    public override Task Get()
    {
        Response.ContentType = "text/html";
        var sb = new StringBuilder();

        // The using declaration disposes the Process object when Get returns. Refresh discards any
        // cached process information before the counters below are read.
        using var process = Process.GetCurrentProcess();
        process.Refresh();

        var systemInfo = GetSystemInformation();
        JObject json = JObject.FromObject(systemInfo);
        JToken cpuInfo = json["CPU"];
        JToken memoryInfo = json["RAM"];
        
        string stat = JsonConvert.SerializeObject(systemInfo);

        sb.AppendLine($"<strong>Operating System </strong><br><hr>Name                       : {GetOSName()}");
        sb.AppendLine($"Platform                   : {Environment.OSVersion.Platform}");
        sb.AppendLine($"Version                    : {Environment.OSVersion.VersionString}");
        sb.AppendLine($"Architecture               : {RuntimeInformation.ProcessArchitecture}");

        // Each memory line shows the raw byte count with group separators, then FormatBytes of the
        // same value. The "#,#" format renders zero as an empty string, so a zero counter shows
        // only " - 0.00 B".
        sb.AppendLine($"<hr><strong>Working Set Memory</strong><br><hr>WorkingSet64               : {process.WorkingSet64.ToString("#,#") + " - " + FormatBytes(process.WorkingSet64)}");
        sb.AppendLine($"PeakWorkingSet64           : {process.PeakWorkingSet64.ToString("#,#") + " - " + FormatBytes(process.PeakWorkingSet64)}");

        sb.AppendLine($"<hr><strong>Virtual Memory</strong><br><hr>NonpagedSystemMemorySize64 : {process.NonpagedSystemMemorySize64.ToString("#,#") + " - " + FormatBytes(process.NonpagedSystemMemorySize64)}");
        sb.AppendLine($"PagedMemorySize64          : {process.PagedMemorySize64.ToString("#,#") + " - " + FormatBytes(process.PagedMemorySize64)}");
        sb.AppendLine($"PagedSystemMemorySize64    : {process.PagedSystemMemorySize64.ToString("#,#") + " - " + FormatBytes(process.PagedSystemMemorySize64)}");
        sb.AppendLine($"PeakPagedMemorySize64      : {process.PeakPagedMemorySize64.ToString("#,#") + " - " + FormatBytes(process.PeakPagedMemorySize64)}");
        sb.AppendLine($"PeakVirtualMemorySize64    : {process.PeakVirtualMemorySize64.ToString("#,#") + " - " + FormatBytes(process.PeakVirtualMemorySize64)}");
        sb.AppendLine($"PrivateMemorySize64        : {process.PrivateMemorySize64.ToString("#,#") + " - " + FormatBytes(process.PrivateMemorySize64)}");
        sb.AppendLine($"VirtualMemorySize64        : {process.VirtualMemorySize64.ToString("#,#") + " - " + FormatBytes(process.VirtualMemorySize64)}");

        // Uptime is given in fractional hours. The start time is converted to UTC so it can be
        // subtracted from DateTime.UtcNow.
        sb.AppendLine($"StartTime                  : {(DateTime.UtcNow - process.StartTime.ToUniversalTime()).TotalHours} hours ago");
        // Seconds elapsed between Program.LastEvent and the current UTC clock.
        sb.AppendLine($"IdleTime                   : {(DateTime.UtcNow - Program.LastEvent).TotalSeconds} seconds");

        // The RAM and CPU lookups read the inner dictionary by key; a key left unset by the
        // platform reader renders as blank.
        sb.AppendLine($"<hr><strong>RAM Information </strong><br><hr>Total Memory               : {(systemInfo.TryGetValue("RAM", out var ram1) && ram1 is Dictionary<string, object> ram1Dict ? ram1Dict.GetValueOrDefault("Total") : null)}");
        sb.AppendLine($"Available Memory           : {(systemInfo.TryGetValue("RAM", out var ram2) && ram2 is Dictionary<string, object> ram2Dict ? ram2Dict.GetValueOrDefault("Available") : null)}");
        sb.AppendLine($"Used Memory                : {(systemInfo.TryGetValue("RAM", out var ram3) && ram3 is Dictionary<string, object> ram3Dict ? ram3Dict.GetValueOrDefault("Used") : null)}");

        // On an unsupported OS the seeded empty dictionaries stay in place, so all CPU and RAM
        // lines render blank. The "Error" key is never shown on the page.
        sb.AppendLine($"<hr><strong>CPU Information </strong><br><hr>CPU Manufacturer           : {(systemInfo.TryGetValue("CPU", out var cpu1) && cpu1 is Dictionary<string, object> cpu1Dict ? cpu1Dict.GetValueOrDefault("Manufacturer") : null)}");
        sb.AppendLine($"CPU Name                   : {(systemInfo.TryGetValue("CPU", out var cpu2) && cpu2 is Dictionary<string, object> cpu2Dict ? cpu2Dict.GetValueOrDefault("Name") : null)}");
        sb.AppendLine($"CPU Cores                  : {(systemInfo.TryGetValue("CPU", out var cpu3) && cpu3 is Dictionary<string, object> cpu3Dict ? cpu3Dict.GetValueOrDefault("Cores") : null)}");
        sb.AppendLine($"CPU Clock Speed            : {(systemInfo.TryGetValue("CPU", out var cpu4) && cpu4 is Dictionary<string, object> cpu4Dict ? cpu4Dict.GetValueOrDefault("ClockSpeed") : null)}<hr>");

        // The statistics sit inside a pre element so the space-padded labels line up. The heading
        // shows the version of the assembly that defines Program, and the whole page goes out in a
        // single Write call.
        Write("<title>Memory & CPU Stat | Two Accounts web</title>" +
            $"<h1 style=\" background: #f0f8ff; padding: 18px; font-weight: bolder; border-radius: 10px; \">Two Accounts Web {typeof(Program).Assembly.GetName().Version!}</h1>" +
            "<h2 style=\"padding-left: 18px; font-weight: bolder; color: #000000;\">Memory & CPU Statistics </h2>" + 
            "<hr />" +
            "<pre style=\" padding: 18px; overflow: auto; font-size: 85 %; line-height: 1.45; color: black; background-color: #dddddd; border-radius: 10px; \">" +
            sb.ToString() +
            "</pre>" +
            "<hr />");

        // All the work above is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
