/*
 * Holds every setting the installer reads: the removal flags, the service and connection values
 * that are serialized to and from JSON, and the install and data folders. The folders are computed
 * from the Windows Program Files and common application data folders on each read and have no
 * setters, so a configuration file can't change them. Properties with initializers keep those
 * defaults when a loaded JSON file leaves them out.
 */
namespace ZenreTec;

internal sealed class InstallerConfig
{
    /// <summary>
    /// When set, install deletes both program folders and both data folders before copying. That
    /// also drops the saved settings and the credential store until install rewrites them.
    /// </summary>
    public bool CleanInstall { get; set; }
    /// <summary>
    /// Only uninstall reads this flag and the next one: this one deletes ProgramFilesRoot and the
    /// IntegracaoMix app folder, and the next deletes ProgramDataRoot and the IntegracaoMix backend
    /// root.
    /// </summary>
    public bool RemoveProgramFiles { get; set; }
    public bool RemoveDataFiles { get; set; }

    /// <summary>
    /// These paths nest: Core lands in ProgramFiles\Garrobex\Core and its data in
    /// CommonApplicationData\Garrobex\Core.
    /// </summary>
    public string ProgramFilesRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Garrobex");
    public string ProgramDataRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrobex");
    public string CoreInstallDir => Path.Combine(ProgramFilesRoot, "Core");
    public string EngineInstallDir => Path.Combine(ProgramFilesRoot, "GarrobexEngineV2");
    public string UpdaterInstallDir => Path.Combine(ProgramFilesRoot, "GarrobexEngineUpdater");
    public string OneTrayInstallDir => Path.Combine(ProgramFilesRoot, "GarrobexOneTray");
    /// <summary>
    /// IntegracaoMix lives beside Garrobex under ProgramFiles, not inside ProgramFilesRoot.
    /// </summary>
    public string IntegracaoMixAppInstallDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "IntegracaoMix");
    public string CoreDataDir => Path.Combine(ProgramDataRoot, "Core");
    public string EngineDataDir => Path.Combine(ProgramDataRoot, "GarrobexEngineV2");
    public string UpdaterDataDir => Path.Combine(ProgramDataRoot, "GarrobexEngineUpdater");
    public string IntegracaoMixBackendRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IntegracaoMix", "Backends");
    public string IntegracaoMixServicesDir => Path.Combine(IntegracaoMixBackendRoot, "services");
    public string IntegracaoMixToolsDir => Path.Combine(IntegracaoMixBackendRoot, "tools");
    /// <summary>
    /// The Gestores credential JSON with the DPAPI-protected password; it sits in the engine data
    /// folder, which install creates before writing this file.
    /// </summary>
    public string EngineCredentialStorePath => Path.Combine(EngineDataDir, "gestores-credentials.dpapi.json");
    public string OneUrl { get; set; } = "https://one.vendor.example";
    public string ActivationToken { get; set; } = string.Empty;
    public string RemoteEngineUrl { get; set; } = "https://remoteengine.vendor.example";
    public string UpdaterManifestUrl { get; set; } = "https://apk.vendor.example/engine/v2/manifest.json";
    public string GestoresConnectionXmlPath { get; set; } = @"C:\Gestor\Gestores\Conexao.xml";
    public string GestoresHost { get; set; } = "localhost";
    public int GestoresPort { get; set; } = 5432;
    public string GestoresDatabase { get; set; } = "gestores";
    public string GestoresUsername { get; set; } = "postgres";
    public string GestoresPassword { get; set; } = string.Empty;
    public string MixFiscalToken { get; set; } = string.Empty;
    public int CorePort { get; set; } = 5158;
    public bool InstallCoreRuntime { get; set; } = true;
    public bool InstallIntegracaoMix { get; set; } = true;
    public bool StartServices { get; set; } = true;
}
