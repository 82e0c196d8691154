using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Un avis laisse sur un coach.</summary>
public sealed record AvisCourt(
    int Etoiles, string Texte, DateTimeOffset? Le, bool Anonyme, NomPublic Auteur);

/// <summary>Annuaire des coachs et choix du client.</summary>
public sealed record AnnuaireCoachs(
    IReadOnlyList<CoachResume> Coachs, ChoixCoaching Choix);
