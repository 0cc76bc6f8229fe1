/*
 * Shows one button per order source and records the chosen source on the current ticket.
 * LoadOrderSources rebuilds the grid from db.OrderSourcesList and stores each OrderSource in its
 * button's Tag. SetOrderSource and SourceButton_Click read that Tag back to highlight a single
 * button. This means LoadOrderSources must run before SetOrderSource can highlight anything.
 */
using CalmeVia.Common;
using FlexButton;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalmeVia.POSModule
{
	/// <summary>
	/// Interaction logic for OrderSourceControl.xaml
	/// </summary>
	public partial class OrderSourceControl : UserControl
	{
		private Brush RegularBackGround = Theme.Neutral;
		private Brush SelectedBackGround = Theme.Accent;
		/// <summary>
		/// This DataContext field provides the source list. It is separate from the WPF DataContext
		/// property, which is set to the view model.
		/// </summary>
		DataContext db = new DataContext();

		TicketViewModel _viewModel;
		Ticket ticket;

		public OrderSourceControl(TicketViewModel viewModel)
		{
			InitializeComponent();
			this.DataContext = viewModel;
			this._viewModel = viewModel;
		}

		public void LoadOrderSources()
		{
			GridOrderSources.Children.Clear();

			foreach(OrderSource orderSource in db.OrderSourcesList)
			{
				// Null entries in the source list get no button.
				if(orderSource!=null)
				{
					FlexButton.FlexButton btnSource = new FlexButton.FlexButton();
					btnSource.Content = orderSource.Name;

					btnSource.ButtonColor = RegularBackGround;
					btnSource.Tag = orderSource;

					btnSource.Click += SourceButton_Click;

					GridOrderSources.Children.Add(btnSource);
				}
			}
		}

		public void SetOrderSource(OrderSource orderSource)
		{
			foreach (var item in GridOrderSources.Children)
			{
				FlexButton.FlexButton btnSource = item as FlexButton.FlexButton;
				OrderSource source = btnSource.Tag as OrderSource;

				if (source == null)
					return;

				// Matching is by Id rather than by reference, so a source object loaded elsewhere
				// still highlights its button.
				if (source.Id == orderSource.Id)
				{
					btnSource.ButtonColor = SelectedBackGround;
				}
				else
				{
					btnSource.ButtonColor = RegularBackGround;
				}
			}
		}

		private void SourceButton_Click(object sender, RoutedEventArgs e)
		{
			// Every button is reset to the neutral brush before the clicked one is highlighted.
			foreach (var item in GridOrderSources.Children)
			{
				(item as FlexButton.FlexButton).ButtonColor = RegularBackGround;
			}

			FlexButton.FlexButton btn = sender as FlexButton.FlexButton;
			OrderSource source = btn.Tag as OrderSource;

			if (source == null)
				return;

			ticket = _viewModel.TicketModel;
			ticket.OrderSourceId = source.Id;
			ticket.OrderSourceId = source.Id;
			// The modified ticket is written back through the TicketModel setter.
			_viewModel.TicketModel = ticket;

			btn.ButtonColor = SelectedBackGround;
		}
	}

}
