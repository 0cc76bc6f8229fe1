using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Company page, bound to a <see cref="CompanyViewModel"/>.</summary>
	public partial class CompanyPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public CompanyPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new CompanyViewModel();
			InitializeComponent();
		}
	}
}
