// Ce que le compilateur XAML de WinUI génère pour App.xaml (x:Class="garnevan.sydario.com.WinUI.App").
namespace garnevan.sydario.com.WinUI;

public partial class App
{
	private bool _contentLoaded;

	public void InitializeComponent()
	{
		if (_contentLoaded) return;
		_contentLoaded = true;
	}
}

#if !DISABLE_XAML_GENERATED_MAIN
/// <summary>Le point d'entrée de la tête Windows : l'application WinUI démarre App.</summary>
public static class Program
{
	[global::System.STAThread]
	static void Main(string[] args) => global::Microsoft.UI.Xaml.Application.Start(_ => new App());
}
#endif
