using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;

internal class Program
{
    private static int Main(string[] args)
    {
        var workingDirectory = Path.Combine(Path.GetTempPath(), "QuaraLio-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(workingDirectory);

        try
        {
            ExtractPayload(workingDirectory);
            var setupPath = Path.Combine(workingDirectory, "garrobex_setup.exe");
            if (!File.Exists(setupPath))
            {
                throw new FileNotFoundException("Interface Flutter do instalador nao encontrada.", setupPath);
            }

            var processInfo = new ProcessStartInfo
            {
                FileName = setupPath,
                WorkingDirectory = workingDirectory,
                UseShellExecute = false
            };

            using var process = Process.Start(processInfo);
            if (process is null)
            {
                throw new InvalidOperationException("Nao foi possivel iniciar o instalador.");
            }

            process.WaitForExit();
            return process.ExitCode;
        }
        catch (Exception e)
        {
            File.WriteAllText(Path.Combine(Path.GetTempPath(), Path.GetFileName(workingDirectory) + "-bootstrapper-error.log"), e.ToString());
            return 1;
        }
        finally
        {
            CleanupDirectory(workingDirectory);
        }
    }

    internal static void ExtractPayload(string target)
    {
        using var stream = typeof(Program).Assembly.GetManifestResourceStream("SetupBundle.zip")
            ?? throw new InvalidOperationException("Bundle embutido nao encontrado. Gere pelo script build-client-runtime-exe.ps1.");
        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
        archive.ExtractToDirectory(target, overwriteFiles: true);
    }

    internal static void CleanupDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch
        {
            // Keep the installer exit code; cleanup failure should not mask setup result.
        }
    }
}
