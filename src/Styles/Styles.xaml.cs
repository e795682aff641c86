/*
 * Backs a MAUI resource dictionary filled from its paired XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CYBERO.MobileMaui
{
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Without this call, the dictionary stays empty.
            InitializeComponent();
        }
    }
}
