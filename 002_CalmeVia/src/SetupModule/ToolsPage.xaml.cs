using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
	/// <summary>The Tools page, bound to a <see cref="ToolsViewModel"/>.</summary>
	public partial class ToolsPage : UserControl
	{
		/// <summary>Creates the page with its view-model.</summary>
		public ToolsPage()
		{
			// The view-model is assigned first so InitializeComponent's bindings find their source
			// at once.
			DataContext = new ToolsViewModel();
			InitializeComponent();
		}
	}
}
