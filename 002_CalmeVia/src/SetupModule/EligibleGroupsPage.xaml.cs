using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Eligible Groups page, bound to an <see cref="EligibleGroupsViewModel"/>.</summary>
	public partial class EligibleGroupsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public EligibleGroupsPage()
		{
			// The view-model comes first so bindings built by InitializeComponent resolve against
			// it at once.
			DataContext = new EligibleGroupsViewModel();
			InitializeComponent();
		}
	}
}
