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
