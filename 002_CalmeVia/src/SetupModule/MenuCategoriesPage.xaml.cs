/*
 * Hosts the menu categories view, giving it a new view model before its XAML loads.
 */
using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
    public partial class MenuCategoriesPage : UserControl
    {
        public MenuCategoriesPage()
        {
            DataContext = new MenuCategoriesViewModel();
            InitializeComponent();
        }
    }
}
