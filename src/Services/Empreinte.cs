using System.Management;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace garnevan.sydario.com.Services;

/// Empreinte matérielle de la machine, stable d'un lancement à l'autre.
/// On hache :
///  - le MachineGuid de Windows (généré à l'installation, stable) ;
///  - l'UUID de la carte mère (SMBIOS, stable, sert de second facteur) ;
/// avec un sel propre à Aldanix. Le résultat est un SHA-256 en hexadécimal =>
/// irréversible, et le sel empêche de le recouper avec une autre application.
///
/// Si elle n'est pas calculable (WMI cassé, environnement virtualisé),
/// on répond null et l'app marche quand même.
/// Jamais d'exception qui remonte au démarrage.
public static class Empreinte
{
    // Sel d'application : change-le si tu changes le format de l'empreinte,
    // sinon les anciennes empreintes ne correspondent plus.
    private const string Sel = "GarneVanBRIBERIX.empreinte.v1.1499";

    // Mémorisée : la requête WMI a une latence (dizaines à centaines de ms).
    private static string? _valeur;

    public static string? Calculer()
    {
        // Only a computed hash is cached. When the result is null, both lookups run again on the
        // next call.
        if (_valeur != null) return _valeur;

        string? guid = MachineGuid();
        string? carte = UuidCarteMere();

        // Aucun des deux facteurs => pas d'empreinte « crédible », on s'abstient.
        if (guid == null && carte == null) return null;

        // The factor order and the '|' separators are part of the format, like Sel. A null factor
        // is written as empty text, so the hash changes if a factor appears or disappears later.
        byte[] haché = SHA256.HashData(Encoding.UTF8.GetBytes($"{guid}|{carte}|{Sel}"));
        return _valeur = Convert.ToHexStringLower(haché);
    }

    // HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\MachineGuid
    // Vue 64 bits : une app 32 bits verrait l'autre.
    private static string? MachineGuid()
    {
        try
        {
            using RegistryKey? racine = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey? clé = racine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // Trimming and lowercasing keep stray spaces or letter case from changing the hash.
            return (clé?.GetValue("MachineGuid") as string)?.Trim().ToLowerInvariant();
        }
        catch
        {
            return null;
        }
    }

    // L'UUID SMBIOS de la carte mère => stable d'un démarrage à l'autre. Une VM
    // ou un PC bas de gamme peut le répondre à zéro : on ignore.
    private static string? UuidCarteMere()
    {
        try
        {
            using var recherche = new ManagementObjectSearcher(
                "SELECT UUID FROM Win32_ComputerSystemProduct");
            foreach (ManagementBaseObject objet in recherche.Get())
            {
                string? uuid = (objet["UUID"] as string)?.Trim().ToUpperInvariant();
                // Valeurs « absentes » : vide, ou seulement des tirets, des zéros ou des F.
                if (string.IsNullOrEmpty(uuid)) continue;
                // Keeps the first UUID with a character other than '-', '0' or 'F'. Lowercase 'f'
                // is covered by the upper-casing above.
                if (uuid.Any(c => c is not ('-' or '0' or 'F'))) return uuid;
            }
        }
        catch
        {
            // WMI indispo (rare) => le MachineGuid suffit, ou on s'abstiendra.
        }
        return null;
    }
}
