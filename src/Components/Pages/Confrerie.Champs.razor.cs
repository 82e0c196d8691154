/*
 * Holds the state fields of the page component served at /confrerie, which derives from
 * PageGrimoire.
 */
using System.Collections.Generic;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Velopack;

namespace garnevan.sydario.com.Components.Pages;

[Route("/confrerie")]
public partial class Confrerie : PageGrimoire
{
    EquipeDetail? _equipe;
    bool _creation;
    private long _scOrganisation;
    private EquipeSansCapitaine? _imagesSc;

/// <summary>
/// Nullable pair of an action and the member it goes with, so null means no pair is currently held.
/// </summary>
private (ActionMembre, Membre)? _aConfirmer;
private IReadOnlyList<JoueurNonAjoute>? _nonAjoutesIronman;

private long? _vue;

        private bool _commeManager;

    private long _entrant;
    private long _sortant;

}
