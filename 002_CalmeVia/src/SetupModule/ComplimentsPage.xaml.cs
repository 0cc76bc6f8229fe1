using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Complimentary Types page, bound to a <see cref="ComplimentsViewModel"/>.</summary>
	public partial class ComplimentsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public ComplimentsPage()
		{
			// Set before InitializeComponent so bindings created from the markup resolve straight
			// to this view-model.
			DataContext = new ComplimentsViewModel();
			InitializeComponent();
		}
	}
}
