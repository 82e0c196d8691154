// Stand-in pour System.Security.Cryptography.ProtectedData (DPAPI de Windows) : le paquet servi
// lève PlatformNotSupportedException hors de Windows. Ici la protection est un AES-GCM dont la clé,
// propre à l'utilisateur, est gardée dans un fichier de son dossier de données : ce qui est protégé
// se relit, et rien d'autre (autre clé, autre entropie, octets altérés : CryptographicException).
namespace System.Security.Cryptography
{
	public enum DataProtectionScope { CurrentUser, LocalMachine }

	public static class ProtectedData
	{
		const int TailleNonce = 12, TailleTag = 16;

		static readonly Lazy<byte[]> Cle = new(() =>
		{
			var fichier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProtectedData", "cle");
			if (File.Exists(fichier)) return File.ReadAllBytes(fichier);
			Directory.CreateDirectory(Path.GetDirectoryName(fichier)!);
			var cle = RandomNumberGenerator.GetBytes(32);
			File.WriteAllBytes(fichier, cle);
			if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(fichier, UnixFileMode.UserRead | UnixFileMode.UserWrite);
			return cle;
		});

		public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
		{
			var sortie = new byte[TailleNonce + TailleTag + userData.Length];
			var nonce = sortie.AsSpan(0, TailleNonce);
			RandomNumberGenerator.Fill(nonce);
			using var aes = new AesGcm(Cle.Value, TailleTag);
			aes.Encrypt(nonce, userData, sortie.AsSpan(TailleNonce + TailleTag), sortie.AsSpan(TailleNonce, TailleTag), optionalEntropy);
			return sortie;
		}

		public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
		{
			if (encryptedData.Length < TailleNonce + TailleTag) throw new CryptographicException("Données protégées invalides.");
			var clair = new byte[encryptedData.Length - TailleNonce - TailleTag];
			using var aes = new AesGcm(Cle.Value, TailleTag);
			aes.Decrypt(encryptedData.AsSpan(0, TailleNonce), encryptedData.AsSpan(TailleNonce + TailleTag),
				encryptedData.AsSpan(TailleNonce, TailleTag), clair, optionalEntropy);
			return clair;
		}
	}
}
