/*
 * Command-line entry point: the first argument, trimmed and lower-cased, picks defaults, install
 * or uninstall. Install and uninstall read a JSON configuration file named by the second argument.
 * Exit codes are 0 on success, 1 when any step throws (with its message on standard error), and 2
 * for an unknown or missing command.
 */
using System.Text.Json;

namespace ZenreTec;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        var command = args.FirstOrDefault()?.Trim().ToLowerInvariant();
        try
        {
            switch (command)
            {
                case "defaults":
                {
                    PrintJson(InstallerOperations.LoadSavedConfigurationForDisplay());
                    return 0;
                }
                case "install":
                {
                    await RunWithConfigAsync(args, (operations, config) => operations.InstallOrUpdateAsync(config, CancellationToken.None));
                    return 0;
                }
                case "uninstall":
                {
                    await RunWithConfigAsync(args, (operations, config) => operations.UninstallAsync(config, CancellationToken.None));
                    return 0;
                }
                default:
                {
                    Console.Error.WriteLine("Uso: ZenreTec defaults|install <config.json>|uninstall <config.json>");
                    return 2;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    internal static async Task RunWithConfigAsync(string[] args, Func<InstallerOperations, InstallerConfig, Task> action)
    {
        // A missing or blank path argument throws, so Main reports it and returns 1.
        if (args.Length < 2 || string.IsNullOrWhiteSpace(args[1]))
        {
            throw new InvalidOperationException("Arquivo de configuracao nao informado.");
        }

        var payload = await File.ReadAllTextAsync(args[1]);
        // A file containing just null deserializes to null and is rejected; missing properties
        // keep their defaults.
        var config = JsonSerializer.Deserialize<InstallerConfig>(payload, JsonOptions())
            ?? throw new InvalidOperationException("Configuracao invalida.");
        var operations = new InstallerOperations(message => Console.WriteLine(message));
        await action(operations, config);
    }

    internal static void PrintJson(InstallerConfig config)
    {
        Console.WriteLine(JsonSerializer.Serialize(config, JsonOptions()));
    }

    /// <summary>
    /// A new options object is built on each call. Camel-case names must match the key removed from
    /// the saved settings, and IgnoreReadOnlyProperties keeps the computed folder paths out of
    /// written JSON.
    /// </summary>
    internal static JsonSerializerOptions JsonOptions()
    {
        return new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false,
            IgnoreReadOnlyProperties = true,
        };
    }
}
