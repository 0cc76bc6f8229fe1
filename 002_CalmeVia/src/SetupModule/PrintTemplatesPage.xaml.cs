using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Print Templates page, bound to a <see cref="PrintTemplatesViewModel"/>.</summary>
	public partial class PrintTemplatesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public PrintTemplatesPage()
		{
			// Set before InitializeComponent so the markup's bindings resolve against this
			// view-model from the start.
			DataContext = new PrintTemplatesViewModel();
			InitializeComponent();
		}
	}
}
