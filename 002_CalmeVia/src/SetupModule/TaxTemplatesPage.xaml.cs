using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Tax Templates page, bound to a <see cref="TaxTemplatesViewModel"/>.</summary>
	public partial class TaxTemplatesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public TaxTemplatesPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new TaxTemplatesViewModel();
			InitializeComponent();
		}
	}
}
