/*
 * Code-behind for a partial class that is paired with a XAML file.
 */
namespace CYBERO.MobileMaui;

public partial class Icons
{
    public Icons()
    {
        // Loads the paired XAML markup into this instance when it is constructed.
        InitializeComponent();
    }
}
