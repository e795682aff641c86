using Microsoft.Maui.Controls.Xaml;

namespace CYBERO.MobileMaui.Themes;

[XamlFilePath("Themes/LightTheme.xaml")]
public partial class LightTheme : ResourceDictionary
{
	public LightTheme()
	{
		// Loads the resources declared in the XAML; without it the dictionary stays empty.
		InitializeComponent();
	}
}
