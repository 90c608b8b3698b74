namespace ZenreTec.Tests;

public class BootstrapperTests
{
    [Fact]
    public void RunsTheSetupFromATempFolderPassesOnItsExitCodeAndCleansUp()
    {
        var temp = Directory.CreateTempSubdirectory().FullName;
        var (exitCode, output) = ProgramRunner.Run("Bootstrapper", temp, [], ("TMPDIR", temp + "/"), ("SETUP_EXIT_CODE", "3"));

        Assert.Equal(3, exitCode);
        Assert.Contains($"Interface do instalador (stand-in) em {temp}/QuaraLio-", output);
        Assert.Empty(Directory.EnumerateFileSystemEntries(temp));
    }
}
