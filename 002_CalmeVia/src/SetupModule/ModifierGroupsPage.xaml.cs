/*
 * Hosts the modifier groups view, giving it a new view model before its XAML loads.
 */
using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
    public partial class ModifierGroupsPage : UserControl
    {
        public ModifierGroupsPage()
        {
            DataContext = new ModifierGroupsViewModel();
            InitializeComponent();
        }
    }
}
