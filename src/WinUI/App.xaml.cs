using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using garnevan.sydario.com.Services;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.ApplicationModel.Resources;
using WinRT.Interop;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Foundation;
using VelopackApp = Velopack.VelopackApp;

namespace garnevan.sydario.com.WinUI;

/// <summary>
/// Fournit un comportement spécifique à l’application pour compléter la classe Application par défaut.
/// </summary>
public partial class App : Microsoft.Maui.MauiWinUIApplication
{
    /// <summary>
    /// Initialise l’objet d’application de singleton. Il s’agit de la première ligne du code créé car
    /// elle correspond à l’équivalent logique de main() ou de WinMain().
    /// </summary>
    public App()
    {
        // Runs first so Velopack's startup handling comes before any window or mutex; a failure is
        // only logged and startup goes on.
        try
        {
            VelopackApp.Build().Run();
        }
        catch (Exception erreur)
        {
            Journal.Noter(erreur, "Velopack au démarrage");
        }

        // Checked before any UI is built, so a second instance exits without creating a window.
        GarantirInstanceUnique();

        // Must be set before the first WebView2 is created, which happens after
        // InitializeComponent.
        Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", Path.Combine(Parametres.DossierDonnees, "WebView2"));

        // Les arguments du navigateur doivent être nettoyés avant le premier WebView2.
        GarderAccelerationMaterielle();

        InitializeComponent();

        UnhandledException += (_, e) => Journal.Noter(e.Exception);
        // A thrown object that is not an Exception is logged as null.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => Journal.Noter(e.ExceptionObject as Exception);
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) => Journal.Noter(e.Exception);
    }

    protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    /// <summary>
    /// Retire les drapeaux qui désactivent le GPU des arguments avant le premier WebView2 :
    /// --disable-gpu, --disable-webgl, --disable-accelerated-*, --disable-3d-apis.
    /// </summary>
    private static void GarderAccelerationMaterielle()
    {
        // For example "--disable-gpu-compositing --lang=fr" becomes "--lang=fr"; only
        // "--disable-3d-apis" needs an exact match.
        var arguments = Environment.GetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS");
        if (string.IsNullOrWhiteSpace(arguments)) return;

        var gardes = arguments
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(a => !a.StartsWith("--disable-gpu", StringComparison.OrdinalIgnoreCase)
                    && !a.StartsWith("--disable-webgl", StringComparison.OrdinalIgnoreCase)
                    && !a.StartsWith("--disable-accelerated", StringComparison.OrdinalIgnoreCase)
                    && !a.Equals("--disable-3d-apis", StringComparison.OrdinalIgnoreCase));
        Environment.SetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS", string.Join(' ', gardes));
    }

    /// <summary>Identifie l'instance unique de l'application.</summary>
    private const string NomInstance = @"Local\GarneVanBRIBERIX";

    // Le mutex vit pour toute la durée du processus : il disparaîtrait s'il était libéré.
    private static System.Threading.Mutex? _instanceUnique;
    private static System.Threading.EventWaitHandle? _signalAfficher;

    /// <summary>
    /// Garantit une seule instance pour l'utilisateur en cours.
    ///
    /// Une seconde instance réveille la première par un événement nommé
    /// d'après le mutex, puis se ferme.
    /// </summary>
    private static void GarantirInstanceUnique()
    {
        // Chaque profil a sa propre instance unique.
        var nom = ProfilApp.Nom is { } profil ? $@"{NomInstance}.profil.{profil}" : NomInstance;

        // A link is read from the command line only when no profile is active; Skip(1) drops the
        // executable path.
        var lienProfil = ProfilApp.Actif ? null : LiensApp.DansArguments(Environment.GetCommandLineArgs().Skip(1));

        // The mutex is taken as owned; premiere is false when another process already holds this
        // name.
        _instanceUnique = new System.Threading.Mutex(true, nom, out var premiere);
        if (!premiere)
        {
            // The link goes to disk before the signal, so the first instance finds it when it
            // wakes.
            if (lienProfil is not null) LiensApp.Deposer(lienProfil);
            try
            {
                using var signal = System.Threading.EventWaitHandle.OpenExisting(nom + ".Afficher");
                signal.Set();
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException) { }
            Environment.Exit(0);
        }

        // Un lien déposé sur le disque est repris.
        if (LiensApp.Reprendre() is { } enAttente) LiensApp.Recevoir(enAttente);

        if (lienProfil is not null) LiensApp.Recevoir(lienProfil);

        // AutoReset: each Set wakes the loop once, then the event closes again.
        _signalAfficher = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, nom + ".Afficher");
        // A background thread, so this loop never keeps the process alive.
        new System.Threading.Thread(() =>
        {
            while (_signalAfficher.WaitOne())
            {
                var lien = LiensApp.Reprendre();
                if (lien is not null) LiensApp.Recevoir(lien);
                // The window may not exist yet, in which case only the link is handled.
                FenetreWindows.Instance?.Afficher();
            }
        }) { IsBackground = true, Name = "Instance unique" }.Start();
    }
}
