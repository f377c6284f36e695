// Runs the example host as its own process on a play script and returns what it printed, so
// that every test starts from a freshly started game.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

static class Host
{
    public static string Play(params string[] script) => Play((IEnumerable<string>)script);

    public static string Play(IEnumerable<string> script)
    {
        string example = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "Example.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{example}\" -") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        using Process process = Process.Start(start);
        process.StandardInput.Write(string.Join("\n", script) + "\n");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
