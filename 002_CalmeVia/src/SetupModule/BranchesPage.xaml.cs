using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Branches page, bound to a <see cref="BranchesViewModel"/>.</summary>
	public partial class BranchesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public BranchesPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new BranchesViewModel();
			InitializeComponent();
		}
	}
}
