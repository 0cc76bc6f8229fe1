/*
 * Hosts the terminals view, assigning a new view model before its XAML loads.
 */
using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
    public partial class TerminalsPage : UserControl
    {
        public TerminalsPage()
        {
            DataContext = new TerminalsViewModel();
            InitializeComponent();
        }
    }
}
