using QRCoder;

namespace garnevan.sydario.com.Services;

/// <summary>QR en PNG pour les codes d'invitation et d'assistance.</summary>
public static class CodeQr
{
    public static byte[] Png(string texte)
    {
        // Correction M, modules de 10 px, zone de silence incluse.
        using var generateur = new QRCodeGenerator();
        using var qr = generateur.CreateQrCode(texte, QRCodeGenerator.ECCLevel.M);
        return new PngByteQRCode(qr).GetGraphic(10, drawQuietZones: true);
    }

    public static string DataUrl(string texte)
        => "data:image/png;base64," + Convert.ToBase64String(Png(texte));

    /// <summary>Écrit le PNG dans Téléchargements (créé s'il n'existe pas) et renvoie son chemin.</summary>
    public static string Enregistrer(string texte, string nom)
    {
        // Built from the profile path, not the shell's Downloads setting.
        var dossier = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        Directory.CreateDirectory(dossier);
        // Characters invalid in a file name become '-', so the name cannot add a path separator.
        var destinataire = string.Concat(nom.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c));
        var chemin = Path.Combine(dossier, "invitation-" + destinataire + ".png");
        // Overwrites any earlier file for the same name.
        File.WriteAllBytes(chemin, Png(texte));
        return chemin;
    }
}
