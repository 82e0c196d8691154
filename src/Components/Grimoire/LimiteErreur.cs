/*
 * Extends the Blazor error boundary so that each rendering exception is logged through Journal and
 * nothing else is done with it.
 */
namespace garnevan.sydario.com.Components.Grimoire;

using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

public sealed class LimiteErreur : ErrorBoundary
{
    protected override Task OnErrorAsync(Exception exception)
    {
        Services.Journal.Noter(exception, "Écran : erreur d'affichage");
        return Task.CompletedTask;
    }
}
