using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Messagerie;

/// <summary>
/// Chiffrement de bout en bout des messages de la messagerie familiale.
///
/// <para>La clé privée P-256 d'une personne est chiffrée sous sa phrase d'appairage
/// (PBKDF2-SHA256, <see cref="ToursParDefaut"/> tours) avant de remonter au relais : seul
/// un appareil connaissant la phrase peut la récupérer.</para>
///
/// <para>Deux appareils calculent une clé commune (ECDH P-256 puis HKDF-SHA256) qui chiffre
/// les messages en AES-GCM ; les données associées lient chaque texte chiffré à son couple
/// expéditeur/destinataire. <see cref="CodeSecurite"/> donne un numéro que les deux bouts
/// peuvent comparer.</para>
/// </summary>
public static class ChiffreMessages
{
    /// <summary>Tours PBKDF2 par défaut.</summary>
    public const int ToursParDefaut = 600_000;

    /// <summary>
    /// 16 serves as the GCM tag length, the PBKDF2 salt length and the hex length kept by IdCle (8
    /// bytes of the digest).
    /// </summary>
    private const int TailleEtiquette = 16;
    /// <summary>
    /// This is a fixed HKDF salt. Changing it changes every pair key, and earlier messages no
    /// longer decrypt.
    /// </summary>
    private static readonly byte[] SelPaire = Encoding.UTF8.GetBytes("briberix-msg-v1");

    /// <summary>Identifiant court d'une clé publique (empreinte SHA-256 tronquée).</summary>
    public static string IdCle(string clePubliqueB64) =>
        Convert.ToHexStringLower(SHA256.HashData(Convert.FromBase64String(clePubliqueB64)))[..TailleEtiquette];

    /// <summary>Clé privée fraîchement générée, déjà scellée sous <paramref name="phrase"/>.</summary>
    public static NouvelleCle CreerCle(string phrase, int tours = ToursParDefaut)
    {
        using var ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        // The unsealed PKCS#8 is returned next to the sealed copy so the device can keep it.
        var pkcs8 = ecdh.ExportPkcs8PrivateKey();
        return new NouvelleCle(Convert.ToBase64String(ecdh.ExportSubjectPublicKeyInfo()), pkcs8,
            Emballer(pkcs8, phrase, tours));
    }

    public static CopieChiffree Emballer(byte[] pkcs8, string phrase, int tours = ToursParDefaut)
    {
        // Salt and IV are fresh on each call, so sealing the same key twice under one phrase gives
        // two different copies.
        var sel = RandomNumberGenerator.GetBytes(TailleEtiquette);
        var iv = RandomNumberGenerator.GetBytes(12);
        var cle = CleDePhrase(phrase, sel, tours);
        try
        {
            return new CopieChiffree(Convert.ToBase64String(ChiffrerGcm(cle, iv, pkcs8, null)),
                Convert.ToBase64String(sel), Convert.ToBase64String(iv), tours);
        }
        finally
        {
            // The derived key is wiped even when encryption throws.
            CryptographicOperations.ZeroMemory(cle);
        }
    }

    /// <summary>Récupère la clé privée (PKCS#8, DER) d'une copie chiffrée, avec la phrase —
    /// <c>null</c> si la phrase est mauvaise ou la copie altérée.</summary>
    public static byte[] Deballer(CopieChiffree copie, string phrase)
    {
        byte[]? cle = null;
        try
        {
            // The round count comes from the copy itself, so copies sealed with different counts
            // all open.
            cle = CleDePhrase(phrase, Convert.FromBase64String(copie.Sel), copie.Tours);
            return DechiffrerGcm(cle, Convert.FromBase64String(copie.Iv),
                Convert.FromBase64String(copie.ClePriveeChiffree), null);
        }
        catch (Exception e) when (e is CryptographicException or FormatException or ArgumentException)
        {
            // A wrong phrase fails the GCM tag check with a CryptographicException instead of
            // yielding garbage bytes.
            return null;
        }
        finally
        {
            if (cle != null)
            {
                CryptographicOperations.ZeroMemory(cle);
            }
        }
    }

    /// <summary>
    /// NFC normalization makes a phrase typed with precomposed or combining accents derive the same
    /// 32-byte AES-256 key.
    /// </summary>
    private static byte[] CleDePhrase(string phrase, byte[] sel, int tours) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(phrase.Normalize(NormalizationForm.FormC)), sel,
            tours, HashAlgorithmName.SHA256, 32);

    /// <summary>Clé AES 256 commune à deux appareils : ECDH P-256 sur leurs paires de clés
    /// respectives, gonflée par HKDF-SHA256. Le sel est fixe (c'est un secret partagé, pas un
    /// mot de passe) et les identifiants des deux clés sont triés : chaque appareil peut la
    /// recalculer.</summary>
    public static byte[] CleDePaire(byte[] monPkcs8, string maCle, string sonSpkiB64, string saCle)
    {
        // Created without a curve; the imported PKCS#8 sets it.
        using var mine = ECDiffieHellman.Create();
        mine.ImportPkcs8PrivateKey(monPkcs8, out _);
        using var leur = ECDiffieHellman.Create();
        leur.ImportSubjectPublicKeyInfo(Convert.FromBase64String(sonSpkiB64), out _);
        var brut = mine.DeriveRawSecretAgreement(leur.PublicKey);
        try
        {
            var ordonne = (string[])[maCle, saCle];
            // The ordinal sort gives both sides the same HKDF info. Ids "b7" and "a3" become
            // "a3|b7" whichever device computes it.
            Array.Sort(ordonne, StringComparer.Ordinal);
            return HKDF.DeriveKey(HashAlgorithmName.SHA256, brut, 32, SelPaire,
                Encoding.UTF8.GetBytes(ordonne[0] + "|" + ordonne[1]));
        }
        finally
        {
            // The raw ECDH secret is wiped once HKDF has consumed it.
            CryptographicOperations.ZeroMemory(brut);
        }
    }

    /// <summary>Chiffre <paramref name="texte"/> de <paramref name="de"/> vers
    /// <paramref name="a"/>. L'IV est tiré au sort à chaque message ; l'AAD lie le texte
    /// chiffré <i>au couple</i> (une ligne déplacée d'un fil dans l'autre ne se déchiffre
    /// plus). Le clair est un objet JSON {t}.</summary>
    public static (string Iv, string Chiffre) Chiffrer(byte[] clePaire, long de, long a, string texte)
    {
        var iv = RandomNumberGenerator.GetBytes(12);
        // The text is wrapped in {"t": ...} so the plaintext is always a JSON object, as
        // Dechiffrer expects.
        var clair = JsonSerializer.SerializeToUtf8Bytes(new { t = texte });
        // The AAD "de>a" depends on direction. A message from 5 to 7 authenticates "5>7" and fails
        // if opened as 7 to 5, even though both directions share one pair key.
        return (Convert.ToBase64String(iv),
            Convert.ToBase64String(ChiffrerGcm(clePaire, iv, clair, Encoding.UTF8.GetBytes($"{de}>{a}"))));
    }

    /// <summary>Le <c>t</c> d'un message chiffré par <see cref="Chiffrer"/> ; chaîne vide si
    /// l'objet n'a pas de <c>t</c> textuel, <c>null</c> si la clé ne convient pas ou si
    /// l'enveloppe est altérée.</summary>
    public static string Dechiffrer(byte[] clePaire, long de, long a, string ivB64, string texteChiffreB64)
    {
        try
        {
            using var doc = JsonDocument.Parse(DechiffrerGcm(clePaire, Convert.FromBase64String(ivB64),
                Convert.FromBase64String(texteChiffreB64), Encoding.UTF8.GetBytes($"{de}>{a}")));
            return doc.RootElement.TryGetProperty("t", out var t) && t.ValueKind == JsonValueKind.String ? t.GetString()! : "";
        }
        catch (Exception e) when (e is CryptographicException or FormatException or JsonException or ArgumentException)
        {
            return null;
        }
    }

    /// <summary>Numéro de sécurité formaté en 12 groupes de 5 chiffres à partir de la
    /// concaténation <b>triée</b> des deux clés publiques, SPKI X.509 DER.
    /// Le tri rend l'ordre identique aux deux bouts, sans quoi chacun afficherait un numéro
    /// différent.</summary>
    public static string CodeSecurite(string spkiA, string spkiB)
    {
        var triees = (string[])[spkiA, spkiB];
        Array.Sort(triees, StringComparer.Ordinal);
        // The sort runs on the base64 strings, not the decoded bytes. This still yields one order
        // on both sides.
        var a = Convert.FromBase64String(triees[0]);
        var b = Convert.FromBase64String(triees[1]);
        var fondu = new byte[a.Length + b.Length];
        a.CopyTo(fondu, 0);
        b.CopyTo(fondu, a.Length);
        var digest = SHA256.HashData(fondu);
        var chiffres = new StringBuilder(60);
        // The 30 iterations read bytes 0 to 30 of the 32-byte digest and produce 60 digits.
        // Example: bytes 0x12 and 0x34 give 4660 % 100 = 60, written "60".
        for (var i = 0; i < 30; i++)
        {
            // Deux octets consécutifs du digest, modulo 100 : deux chiffres.
            chiffres.Append((((digest[i] << 8) | digest[i + 1]) % 100).ToString("00"));
        }
        // The 60 digits are cut into 12 space-separated groups of 5.
        return string.Join(' ', Enumerable.Range(0, 12).Select(k => chiffres.ToString(k * 5, 5)));
    }

    private static byte[] ChiffrerGcm(byte[] cle, byte[] iv, byte[] clair, byte[]? associees)
    {
        using var aes = new AesGcm(cle, TailleEtiquette);
        // The output is the ciphertext followed by the 16-byte tag, so 10 bytes of plaintext give
        // 26.
        var sortie = new byte[clair.Length + TailleEtiquette];
        aes.Encrypt(iv, clair, sortie.AsSpan(0, clair.Length), sortie.AsSpan(clair.Length), associees);
        return sortie;
    }

    private static byte[] DechiffrerGcm(byte[] cle, byte[] iv, byte[] chiffre, byte[]? associees)
    {
        // Checked first so the plaintext length below can't go negative.
        if (chiffre.Length < TailleEtiquette)
        {
            throw new CryptographicException("Texte chiffré trop court.");
        }

        using var aes = new AesGcm(cle, TailleEtiquette);
        var clair = new byte[chiffre.Length - TailleEtiquette];
        aes.Decrypt(iv, chiffre.AsSpan(0, clair.Length), chiffre.AsSpan(clair.Length), clair, associees);
        return clair;
    }

    /// <summary>Résultat de <see cref="CreerCle"/> : la clé publique en clair, le PKCS#8 à
    /// garder sur l'appareil, et la copie chiffrée qui remonte au relais.</summary>
    public sealed record NouvelleCle(string ClePublique, byte[] Pkcs8, CopieChiffree Copie);

    /// <summary>Clé privée scellée sous une phrase, prête à remonter au relais — base64
    /// standard, comme le reste des octets qui voyagent en JSON.</summary>
    public sealed record CopieChiffree(string ClePriveeChiffree, string Sel, string Iv, int Tours);
}
