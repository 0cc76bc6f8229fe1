using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Promotions page, bound to a <see cref="PromotionsViewModel"/>.</summary>
	public partial class PromotionsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public PromotionsPage()
		{
			// The view-model is assigned first so InitializeComponent's bindings see it
			// immediately.
			DataContext = new PromotionsViewModel();
			InitializeComponent();
		}
	}
}
