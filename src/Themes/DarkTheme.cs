/*
 * Dark theme resource dictionary; its resources are loaded from its markup when it is constructed.
 */
namespace CYBERO.MobileMaui.Themes;

public partial class DarkTheme : ResourceDictionary
{
	public DarkTheme()
	{
		InitializeComponent();
	}
}
