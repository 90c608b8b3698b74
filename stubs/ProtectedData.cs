// Stand-in for Windows' DPAPI (System.Security.Cryptography.ProtectedData), which this machine lacks.
// It does not encrypt: Protect hands back a copy of the bytes.
namespace System.Security.Cryptography;

internal enum DataProtectionScope
{
    CurrentUser,
    LocalMachine,
}

internal static class ProtectedData
{
    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        return (byte[])userData.Clone();
    }
}
