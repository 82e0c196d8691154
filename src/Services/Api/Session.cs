using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Corps de <c>POST /Session</c>.
/// </summary>
/// <param name="Justification">Facultative ; absente du corps par défaut.</param>
public sealed record DemandeConnexion(string Courriel, string MotDePasse, string Rester, Appareil Appareil, string? Justification = null);
