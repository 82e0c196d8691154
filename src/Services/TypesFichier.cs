namespace garnevan.sydario.com.Services;

/// <summary>Reconnaît un fichier média à son contenu, jamais à son nom.</summary>
public static class TypesFichier
{
    /// <summary>
    /// The offset i is absolute within o. The length test runs first, so a short or empty array
    /// returns false instead of throwing from AsSpan.
    /// </summary>
    private static bool A(byte[] o, int i, params byte[] b) => o.Length >= i + b.Length && o.AsSpan(i, b.Length).SequenceEqual(b);

    /// <summary>Le type MIME reconnu aux premiers octets, ou null.</summary>
    public static string? Type(byte[] o) => A(o, 0, 137, 80, 78, 71) ? "image/png"
        : A(o, 0, 255, 216, 255) ? "image/jpeg"
        : A(o, 0, 71, 73, 70, 56) ? "image/gif"
        : A(o, 0, "RIFF"u8.ToArray()) && A(o, 8, "WEBP"u8.ToArray()) ? "image/webp"
        : A(o, 4, "ftyp"u8.ToArray()) ? "video/mp4"
        : A(o, 0, 26, 69, 223, 163) ? "video/webm"
        : null;

    /// <summary>
    /// Null gives false. The comparison is ordinal and case-sensitive, so only the lowercase prefix
    /// produced by Type matches.
    /// </summary>
    public static bool EstVideo(string? type) => type?.StartsWith("video/", StringComparison.Ordinal) ?? false;

    /// <summary>GIF, ou WebP portant un chunk ANIM.</summary>
    public static bool EstAnime(byte[] o, string? type) => type switch
    {
        "image/gif" => true,
        "image/webp" => o.AsSpan(0, Math.Min(o.Length, 64)).IndexOf("ANIM"u8) >= 0,
        _ => false,
    };

    /// <summary>Extension héritée du type, vide si inconnu.</summary>
    public static string Extension(string? type) => type switch
    {
        "image/png" => ".png",
        "image/jpeg" => ".jpg",
        "image/gif" => ".gif",
        "image/webp" => ".webp",
        "video/mp4" => ".mp4",
        "video/webm" => ".webm",
        _ => "",
    };
}
