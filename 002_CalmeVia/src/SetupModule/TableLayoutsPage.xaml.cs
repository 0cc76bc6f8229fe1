using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Table Layouts page, bound to a <see cref="TableLayoutsViewModel"/>.</summary>
	public partial class TableLayoutsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public TableLayoutsPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new TableLayoutsViewModel();
			InitializeComponent();
		}
	}
}
