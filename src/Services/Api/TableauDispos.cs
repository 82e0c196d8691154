/*
 * Bundles filters, choices and player, team, organisation and coach lists; omitted Coachs stays
 * null.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record TableauDispos(
    FiltresDispos Filtres,
    ChoixDispos Choix,
    IReadOnlyList<JoueurDispo> Joueurs,
    IReadOnlyList<EquipeDispo> Equipes,
    IReadOnlyList<OrganisationDispo> Organisations,
    IReadOnlyList<CoachDispo>? Coachs = null);
