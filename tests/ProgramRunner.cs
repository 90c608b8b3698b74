using System.Diagnostics;

namespace ZenreTec.Tests;

internal static class ProgramRunner
{
    /// <summary>
    /// Starts a built program from the test output folder, as a user starts it.
    /// </summary>
    public static (int ExitCode, string Output) Run(string program, string workingDirectory, string[] arguments, params (string Name, string Value)[] environment)
    {
        var startInfo = new ProcessStartInfo("dotnet", arguments.Prepend(Path.Combine(AppContext.BaseDirectory, program + ".dll")))
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var (name, value) in environment)
        {
            startInfo.Environment[name] = value;
        }

        using var process = Process.Start(startInfo)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }
}
