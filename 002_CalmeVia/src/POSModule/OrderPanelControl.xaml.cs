/*
 * Shows the ticket's orders and keeps the view model's SelectedOrdersList1 in step with the
 * ListBox's selection, which the move-orders action reads. The constructor registers OnItemAdded
 * as the view model's add-order callback.
 */
using EvvaTra.Domain.Models.Settings;
using CalmeVia.Common;
using Entity = EvvaTra.Domain.Models.Settings.Entity;
using EvvaTra.Domain.Models.Ticket;
using FlexButton;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using EvvaTra.Domain;

namespace CalmeVia.POSModule
{
	/// <summary>
	/// Interaction logic for OrderPanelControl.xaml
	/// </summary>
	public partial class OrderPanelControl : UserControl
	{
		TicketViewModel _viewModel;
		public OrderPanelControl(TicketViewModel viewModel)
		{
			InitializeComponent();
			this.DataContext = viewModel;
			this._viewModel = viewModel;

			viewModel.EventOnAddOrder = new System.Action(OnItemAdded);
		}

		public void OnItemAdded()
		{
			
		}

		/// <summary>
		/// Appends added orders, creating the collection on first use, then removes deselected
		/// ones. Afterwards it recomputes which order action buttons are visible.
		/// </summary>
		private void ListBox_Orders_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox sen = (ListBox)sender;

			foreach (Order newOrder in e.AddedItems)
			{
				if (_viewModel.SelectedOrdersList1 == null) _viewModel.SelectedOrdersList1 = new ObservableCollection<Order>();
				_viewModel.SelectedOrdersList1.Add(newOrder);
			}

			if(_viewModel.SelectedOrdersList1 != null)
			{
				foreach (Order removedOrder in e.RemovedItems)
				{
					_viewModel.SelectedOrdersList1.Remove(removedOrder);
				}
			}

			_viewModel.AdjustOrderActionButtionsVisibility();
		}
	}
}
