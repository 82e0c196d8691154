using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Comptes déjà utilisés sur ce poste, chacun avec son jeton, pour basculer
/// de l'un à l'autre d'un seul clic. Le fichier est protégé par DPAPI pour
/// l'utilisateur courant.
/// </summary>
public sealed class CoffreJetons
{
    public IReadOnlyList<CompteGarde> Comptes => _contenu.Comptes;

    /// <summary>
    /// Falls back to the first account when the active id is missing from the list. Null only when
    /// no account is kept.
    /// </summary>
    public CompteGarde? Actif =>
        Comptes.FirstOrDefault(c => c.Id == _contenu.Actif) ?? Comptes.FirstOrDefault();

    public void Garder(CompteGarde compte)
    {
        // Accounts are keyed by Id plus Simule, so the same id can be kept once real and once
        // simulated. The latest one goes first.
        _contenu.Comptes.RemoveAll(c => c.Id == compte.Id && c.Simule == compte.Simule);
        _contenu.Comptes.Insert(0, compte);
        _contenu = _contenu with { Actif = compte.Id };
        Ecrire();
    }

    public void MettreAvatar(long id, string avatar)
    {
        var i = _contenu.Comptes.FindIndex(c => c.Id == id);
        // No write when the avatar is unchanged. Only the first entry with this id is updated,
        // whatever its Simule.
        if (i < 0 || _contenu.Comptes[i].Avatar == avatar) return;
        _contenu.Comptes[i] = _contenu.Comptes[i] with { Avatar = avatar };
        Ecrire();
    }

    // Ne touche pas au jeton.
    public void Activer(long id)
    {
        // The id is not checked. An unknown id makes Actif fall back to the first account.
        _contenu = _contenu with { Actif = id };
        Ecrire();
    }

    public void Oublier(long id)
    {
        _contenu.Comptes.RemoveAll(c => c.Id == id);
        // Removes every entry with this id, both Simule variants. The active account becomes the
        // first remaining one, or null when the list is empty.
        _contenu = _contenu with { Actif = _contenu.Comptes.FirstOrDefault()?.Id };
        Ecrire();
    }

    // Chiffré par DPAPI pour l'utilisateur courant, avec cette entropie.
    private static readonly string Fichier = Path.Combine(Parametres.DossierDonnees, "comptes.bin");
    /// <summary>
    /// Changing this entropy makes existing files unreadable; Lire then starts from an empty list.
    /// </summary>
    private static readonly byte[] Entropie = Encoding.UTF8.GetBytes("GarneVanBRIBERIX.comptes.v1");

    private sealed record Contenu(List<CompteGarde> Comptes, long? Actif);

    private static Contenu Lire()
    {
        try
        {
            if (File.Exists(Fichier))
                return JsonSerializer.Deserialize<Contenu>(
                    ProtectedData.Unprotect(File.ReadAllBytes(Fichier), Entropie, DataProtectionScope.CurrentUser)) ?? new([], null);
        }
        catch (Exception ex) when (ex is CryptographicException or JsonException or IOException) { }
        // A missing, corrupt or undecryptable file gives an empty list, and the next Ecrire
        // overwrites it.
        return new([], null);
    }

    private void Ecrire()
    {
        try
        {
            Directory.CreateDirectory(Parametres.DossierDonnees);
            var octets = JsonSerializer.SerializeToUtf8Bytes(_contenu);
            File.WriteAllBytes(Fichier, ProtectedData.Protect(octets, Entropie, DataProtectionScope.CurrentUser));
        }
        // Gardé au silence : une écriture ratée (disque, droits) ne doit pas
        // casser l'interface — le compte est gardé en mémoire pour la session.
        catch (Exception ex) when (ex is CryptographicException or IOException or UnauthorizedAccessException or PlatformNotSupportedException) { }
    }

    private Contenu _contenu = Lire();
}

public sealed record CompteGarde(long Id, string Nom, string Avatar, string Jeton, bool Simule);
