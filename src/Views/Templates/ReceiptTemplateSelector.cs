/*
 * Chooses how each expense is displayed: an item whose ShowManuallyText is false gets the normal
 * template, and any other item gets the scanning template.
 */
using CYBERO.MobileMaui.Models;
using Microsoft.Extensions.DependencyInjection;
using CYBERO.MobileMaui.ViewModels;


namespace CYBERO.MobileMaui.Views.Templates
{
    public class ReceiptTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are assigned from outside through these properties, and the selector
        /// returns one of them.
        /// </summary>
        public DataTemplate receiptNormalDataTemplate { get; set; }
        public DataTemplate receiptScanningDataTemplate { get; set; }

        public ReceiptTemplateSelector()
        {
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if((item as Expense).ShowManuallyText == false)
                return receiptNormalDataTemplate;
            else
                return receiptScanningDataTemplate;
        }
    }
}
