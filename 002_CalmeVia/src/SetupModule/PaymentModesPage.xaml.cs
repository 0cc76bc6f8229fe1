using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Payment Modes page, bound to a <see cref="PaymentModesViewModel"/>.</summary>
	public partial class PaymentModesPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public PaymentModesPage()
		{
			// Set before InitializeComponent so the bindings in the markup find it at once.
			DataContext = new PaymentModesViewModel();
			InitializeComponent();
		}
	}
}
