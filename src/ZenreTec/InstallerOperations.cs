/*
 * Installs, updates and uninstalls the Garrobex components by copying payload folders, creating
 * data folders, writing the credential store and saved settings, and driving Windows services
 * through sc.exe. Both public entry points first stop and delete every known service, so file
 * copies and folder deletes run with the services stopped. The component table links each payload
 * folder name to its install folder, whether it is wanted, and its service name, if any.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ZenreTec;

/// <summary>
/// Installs, updates and removes the Garrobex components, their data folders, the Gestores
/// credential store and the Windows services, logging each step.
/// </summary>
internal sealed class InstallerOperations
{
    private readonly Action<string> log;

    public InstallerOperations(Action<string> log)
    {
        this.log = log;
    }

    /// <summary>
    /// The settings saved by the last install, without the password, or the defaults when none were saved.
    /// </summary>
    public static InstallerConfig LoadSavedConfigurationForDisplay()
    {
        // The saved-settings path depends only on the machine's common data folder, so a fresh
        // default instance gives the same path that install wrote to.
        var path = SavedConfigurationPath(new InstallerConfig());
        if (!File.Exists(path))
        {
            return new InstallerConfig();
        }

        return JsonSerializer.Deserialize<InstallerConfig>(File.ReadAllText(path), Program.JsonOptions()) ?? new InstallerConfig();
    }

    public async Task InstallOrUpdateAsync(InstallerConfig config, CancellationToken cancellationToken)
    {
        // sc create below must succeed, so any existing service with the same name has to be
        // deleted first. Failures from stopping or deleting services that don't exist are ignored.
        await RemoveServicesAsync(config, cancellationToken);
        if (config.CleanInstall)
        {
            DeleteFolders(config.ProgramFilesRoot, config.IntegracaoMixAppInstallDir, config.ProgramDataRoot, config.IntegracaoMixBackendRoot);
        }

        var components = Components(config).Where(component => component.Wanted).ToList();
        foreach (var (name, installDir, _, _) in components)
        {
            // Each component's files come from payload\<name> beside the running executable, for
            // example payload\Core for the Core component.
            var source = Path.Combine(AppContext.BaseDirectory, "payload", name);
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException($"Arquivos do componente {name} nao encontrados em {source}.");
            }

            log($"Copiando {name} para {installDir}...");
            foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                // Relative paths keep the payload's subfolder layout, so payload\Core\bin\a.dll
                // lands in CoreInstallDir\bin\a.dll. Existing files are overwritten.
                var target = Path.Combine(installDir, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target, true);
            }
        }

        // The last two data folders belong to IntegracaoMix.
        var dataDirs = new[] { config.CoreDataDir, config.EngineDataDir, config.UpdaterDataDir, config.IntegracaoMixServicesDir, config.IntegracaoMixToolsDir };
        // With InstallIntegracaoMix off, SkipLast(2) leaves only the Core, engine and updater data
        // folders; with it on, all five are created. EngineDataDir must exist before the
        // credential store is written below.
        foreach (var dataDir in dataDirs.SkipLast(config.InstallIntegracaoMix ? 0 : 2))
        {
            Directory.CreateDirectory(dataDir);
        }

        log("Gravando credenciais do Gestores...");
        // LocalMachine scope ties the ciphertext to this machine rather than one user account, so
        // services running under other accounts on this machine can unprotect it. No extra entropy
        // is passed.
        var password = ProtectedData.Protect(Encoding.UTF8.GetBytes(config.GestoresPassword), null, DataProtectionScope.LocalMachine);
        var credentials = new { host = config.GestoresHost, port = config.GestoresPort, database = config.GestoresDatabase, username = config.GestoresUsername, password = Convert.ToBase64String(password) };
        await File.WriteAllTextAsync(config.EngineCredentialStorePath, JsonSerializer.Serialize(credentials), cancellationToken);

        // The password lives only in the credential store.
        var saved = JsonSerializer.SerializeToNode(config, Program.JsonOptions())!.AsObject();
        // The serializer options camel-case GestoresPassword, which gives this key.
        saved.Remove("gestoresPassword");
        await File.WriteAllTextAsync(SavedConfigurationPath(config), saved.ToJsonString(), cancellationToken);

        // Only wanted components with a service name get a service: GarrobexCore when the Core
        // runtime is installed, plus the engine and updater services.
        foreach (var (_, installDir, _, service) in components.Where(component => component.Service is not null))
        {
            log($"Criando servico {service}...");
            // The executable is expected at <installDir>\<service>.exe, for example
            // CoreInstallDir\GarrobexCore.exe, and start= auto makes Windows start it at boot. A
            // non-zero sc.exe exit throws and skips the remaining steps.
            await RunServiceControlAsync(true, cancellationToken, "create", service!, "binPath=", Path.Combine(installDir, service + ".exe"), "start=", "auto");
            if (config.StartServices)
            {
                await RunServiceControlAsync(true, cancellationToken, "start", service!);
            }
        }

        log("Instalacao concluida.");
    }

    public async Task UninstallAsync(InstallerConfig config, CancellationToken cancellationToken)
    {
        await RemoveServicesAsync(config, cancellationToken);
        if (config.RemoveProgramFiles)
        {
            DeleteFolders(config.ProgramFilesRoot, config.IntegracaoMixAppInstallDir);
        }

        if (config.RemoveDataFiles)
        {
            DeleteFolders(config.ProgramDataRoot, config.IntegracaoMixBackendRoot);
        }

        log("Desinstalacao concluida.");
    }

    /// <summary>
    /// The engine, updater and tray are always wanted. RemoveServicesAsync ignores Wanted, so it
    /// stops and deletes all three named services even for components that are not being installed.
    /// </summary>
    private static (string Name, string InstallDir, bool Wanted, string? Service)[] Components(InstallerConfig config)
    {
        return new[]
        {
            ("Core", config.CoreInstallDir, config.InstallCoreRuntime, (string?)"GarrobexCore"),
            ("GarrobexEngineV2", config.EngineInstallDir, true, "GarrobexEngineV2"),
            ("GarrobexEngineUpdater", config.UpdaterInstallDir, true, "GarrobexEngineUpdater"),
            ("GarrobexOneTray", config.OneTrayInstallDir, true, null),
            ("IntegracaoMix", config.IntegracaoMixAppInstallDir, config.InstallIntegracaoMix, null),
        };
    }

    private static string SavedConfigurationPath(InstallerConfig config)
    {
        return Path.Combine(config.ProgramDataRoot, "installer-config.json");
    }

    /// <summary>
    /// Stops and deletes the services; on a first install they don't exist yet, so failures are ignored.
    /// </summary>
    private async Task RemoveServicesAsync(InstallerConfig config, CancellationToken cancellationToken)
    {
        foreach (var service in Components(config).Select(component => component.Service).OfType<string>())
        {
            log($"Removendo servico {service}...");
            await RunServiceControlAsync(false, cancellationToken, "stop", service);
            await RunServiceControlAsync(false, cancellationToken, "delete", service);
        }
    }

    private void DeleteFolders(params string[] folders)
    {
        foreach (var folder in folders.Where(Directory.Exists))
        {
            log($"Removendo {folder}...");
            Directory.Delete(folder, true);
        }
    }

    private static async Task RunServiceControlAsync(bool mustSucceed, CancellationToken cancellationToken, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("sc.exe") { UseShellExecute = false };
        foreach (var argument in arguments)
        {
            // ArgumentList quotes each argument on its own, so sc.exe receives binPath= and a path
            // containing spaces as two separate tokens.
            startInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("Nao foi possivel iniciar o sc.exe.");
        await process.WaitForExitAsync(cancellationToken);
        if (mustSucceed && process.ExitCode != 0)
        {
            throw new InvalidOperationException($"sc.exe {string.Join(' ', arguments)} falhou com codigo {process.ExitCode}.");
        }
    }
}
