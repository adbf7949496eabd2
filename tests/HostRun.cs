using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Runs the host stand-in with both scripts as a user does: a fresh working folder (optionally with a
/// prepared scripts/XPSystemConfig.ini), the typed commands on standard input, one process per run.
/// </summary>
internal sealed class HostRun
{
    public string Output { get; private set; }
    public string Ini { get; private set; }
    public string Folder { get; private set; }

    public string[] Lines => Output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

    public static HostRun Start(string commands, string ini = null, string folder = null)
    {
        folder ??= Path.Combine(Path.GetTempPath(), "xpsm-" + Guid.NewGuid().ToString("N"));
        string config = Path.Combine(folder, "scripts", "XPSystemConfig.ini");
        Directory.CreateDirectory(Path.GetDirectoryName(config));
        if (ini != null) File.WriteAllText(config, ini);

        string bin = AppDomain.CurrentDomain.BaseDirectory;
        string host = Path.Combine(bin, "Host.exe"), scripts = Path.Combine(bin, "XPSystemMulti.dll");
        bool mono = Type.GetType("Mono.Runtime") != null;
        var info = new ProcessStartInfo(mono ? "mono" : host, (mono ? $"\"{host}\" " : "") + $"\"{scripts}\"")
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (Process process = Process.Start(info))
        {
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            var run = new HostRun
            {
                Output = output + error.Result,
                Folder = folder,
                Ini = File.Exists(config) ? File.ReadAllText(config) : ""
            };
            return run;
        }
    }

    /// <summary>
    /// The value of Key in [Section] of the INI the run left, or null.
    /// </summary>
    public string IniValue(string section, string key)
    {
        Match m = Regex.Match(Ini, @"^\[" + Regex.Escape(section) + @"\][^\[]*?^" + Regex.Escape(key) + @" = (.*)$",
                              RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value.TrimEnd('\r') : null;
    }

    public int Count(string text) => Regex.Matches(Output, Regex.Escape(text)).Count;

    /// <summary>
    /// An INI with the default player's character section, its lines separated by ';'.
    /// </summary>
    public static string CharacterIni(string lines) => "[Character_225514697]\n" + lines.Replace(";", "\n") + "\n";

    public static string Repeat(string text, int times) => string.Concat(Enumerable.Repeat(text, times));
}
