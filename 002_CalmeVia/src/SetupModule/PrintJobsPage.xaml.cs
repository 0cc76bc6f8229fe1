using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Print Jobs page, bound to a <see cref="PrintJobsViewModel"/>.</summary>
	public partial class PrintJobsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public PrintJobsPage()
		{
			// The view-model is assigned first so bindings created by InitializeComponent see it
			// immediately.
			DataContext = new PrintJobsViewModel();
			InitializeComponent();
		}
	}
}
