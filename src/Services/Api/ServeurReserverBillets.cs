/*
 * Records for a team and reserved ticket counts by key, with an optional total.
 */
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

public sealed record EquipeBillets(long Id, string Nom);

public sealed record ReserveBillets(int? Total, IReadOnlyDictionary<string, int> ParCup);
