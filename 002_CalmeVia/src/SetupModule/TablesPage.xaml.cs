using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Tables page, bound to a <see cref="TablesViewModel"/>.</summary>
	public partial class TablesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public TablesPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new TablesViewModel();
			InitializeComponent();
		}
	}
}
