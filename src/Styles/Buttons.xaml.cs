/*
 * Code-behind for a resource dictionary whose entries are declared in XAML.
 */
namespace CYBERO.MobileMaui;

public partial class Buttons : ResourceDictionary
{
    public Buttons()
    {
        // Loads the entries declared in the paired XAML into this dictionary.
        InitializeComponent();
    }
}
