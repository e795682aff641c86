
/*
 * Light theme resource dictionary whose constructor loads the resources declared in its XAML
 * markup.
 */
namespace CYBERO.MobileMaui.Themes;

public partial class LightTheme : ResourceDictionary
{
	public LightTheme()
	{
		InitializeComponent();
	}
}
