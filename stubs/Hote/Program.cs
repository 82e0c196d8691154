// Stand-in pour la tête Windows de MAUI (src/WinUI/App.xaml.cs sur MauiWinUIApplication) : ce qu'elle fait
// au lancement, sans aucun évènement de Windows. La fenêtre s'ouvre dans un navigateur, à l'adresse écrite.
using Microsoft.Extensions.DependencyInjection;

var app = garnevan.sydario.com.MauiProgram.CreateMauiApp();
var fenetre = app.Services.GetRequiredService<Microsoft.Maui.IApplication>().CreateWindow(null);
await app.HebergerAsync(fenetre);
