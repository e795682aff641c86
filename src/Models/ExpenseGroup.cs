/*
 * List of expenses labelled with a group name, built from an existing list.
 */
using System.Collections.Generic;

namespace CYBERO.MobileMaui.Models
{
    public class ExpenseGroup : List<Expense>
    {
        public string Name { get; private set; }

        public ExpenseGroup(string name, List<Expense> receipts) : base(receipts)
        {
            Name = name;
        }
    }
}
