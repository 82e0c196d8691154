// Ce que le compilateur XAML de MAUI génère pour App.xaml (x:Class="garnevan.sydario.com.App").
namespace garnevan.sydario.com;

public partial class App
{
	/// <summary>
	/// Parses App.xaml at run time and applies its content to this instance.
	/// </summary>
	private void InitializeComponent() => global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, typeof(App));
}
