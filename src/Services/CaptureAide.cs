namespace garnevan.sydario.com.Services;

/// <summary>Ce que la boîte d'aide envoie avec son message — la capture et ce qu'on en a masqué.</summary>
public sealed record CaptureAide(byte[] Jpeg, string Masque);
