namespace ZenreTec.Tests;

/// <summary>
/// These tests share /usr/share/Garrobex, so they stay in one class, which xunit runs one test at a time.
/// </summary>
public sealed class ZenreTecTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        foreach (var path in new[] { "/usr/share/Garrobex", "/usr/share/IntegracaoMix", folder })
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

    private (int ExitCode, string Output) Run(params string[] arguments)
    {
        return ProgramRunner.Run("ZenreTec", folder, arguments);
    }

    private string Settings(string json)
    {
        File.WriteAllText(Path.Combine(folder, "settings.json"), json);
        return "settings.json";
    }

    [Fact]
    public void InstallCopiesComponentsStoresCredentialsStartsServicesAndSavesSettings()
    {
        var settings = Settings("""{"activationToken":"tok-42","gestoresPassword":"segredo","gestoresHost":"db-host","startServices":true,"installIntegracaoMix":false}""");

        var (exitCode, output) = Run("install", settings);

        Assert.Equal(0, exitCode);
        Assert.Contains("[SC] start GarrobexCore", output);
        Assert.True(File.Exists(Path.Combine(folder, "Garrobex", "Core", "GarrobexCore.exe")));
        Assert.False(Directory.Exists(Path.Combine(folder, "IntegracaoMix")));
        Assert.Contains("\"host\":\"db-host\"", File.ReadAllText("/usr/share/Garrobex/GarrobexEngineV2/gestores-credentials.dpapi.json"));

        var (_, defaults) = Run("defaults");
        Assert.Contains("\"activationToken\":\"tok-42\"", defaults);
        Assert.Contains("\"gestoresPassword\":\"\"", defaults);
        Assert.DoesNotContain("programFilesRoot", defaults);
    }

    [Fact]
    public void UninstallRemovesProgramAndDataFolders()
    {
        Run("install", Settings("""{"activationToken":"tok-42"}"""));

        var (exitCode, _) = Run("uninstall", Settings("""{"removeProgramFiles":true,"removeDataFiles":true}"""));

        Assert.Equal(0, exitCode);
        Assert.False(Directory.Exists(Path.Combine(folder, "Garrobex")));
        Assert.False(Directory.Exists(Path.Combine(folder, "IntegracaoMix")));
        Assert.False(Directory.Exists("/usr/share/Garrobex"));
        Assert.False(Directory.Exists("/usr/share/IntegracaoMix/Backends"));
        Assert.Contains("\"activationToken\":\"\"", Run("defaults").Output);
    }

    [Fact]
    public void MistakesInTheCommandLineAreReported()
    {
        var (noCommand, usage) = Run();
        Assert.Equal(2, noCommand);
        Assert.Contains("Uso: ZenreTec", usage);

        var (noFile, message) = Run("install");
        Assert.Equal(1, noFile);
        Assert.Contains("Arquivo de configuracao nao informado.", message);
    }
}
