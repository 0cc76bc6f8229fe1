/*
 * Builds a tabbed touch panel of modifier buttons for one ticket order, or for one modifier
 * already on an order, and applies each tap to the ticket. LoadModifiers sets the editing level
 * and a working list of OrderModifier entries. GenerateModifierGroupTabs then creates one tab per
 * configured group, from up to nine slots, each holding a grid of FlexButtons. A tap goes through
 * BtnModifierItem_Click to AddModifierToOrder or AddModifierToModifier, which change quantities
 * within the group's Min and Max, redraw the button and the group's status line, and write the
 * positive-quantity entries back to the order or parent modifier. Holding a button for about a
 * second instead clears that item through a DispatcherTimer, and after each change
 * EnableDisableCloseButton asks the ticket actions whether the minimum is met.
 */
using FlexButton;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for ModifierControl.xaml
    /// </summary>
    public partial class ModifierControl : UserControl
    {
        /// <summary>
        /// View model that owns the ticket; it is also the control's binding context, receives
        /// modifier changes and closes the panels.
        /// </summary>
        TicketViewModel TicketViewModel;
        DataContext db = new DataContext();

        /// <summary>
        /// Order being edited; set by both LoadModifiers overloads.
        /// </summary>
        Order ModifyingOrder;
        /// <summary>
        /// Parent modifier whose child modifiers are edited; set only by the second-level overload,
        /// so during first-level editing it keeps whatever the last second-level load left there.
        /// </summary>
        OrderModifier ModifyingOrderModifier;

        /// <summary>
        /// Working list for the current level; it may hold zero-quantity entries, which are
        /// filtered out whenever the list is written back to the order or parent modifier.
        /// </summary>
        System.Collections.Generic.List<OrderModifier> ModificationsList = new System.Collections.Generic.List<OrderModifier>();
       

        /// <summary>
        /// Chooses between editing an order's modifiers (true) and a modifier's child modifiers
        /// (false); every tap, hold and close handler branches on it.
        /// </summary>
        bool IsFirstLevelModification = true;
        /// <summary>
        /// When true, EnableDisableCloseButton closes the panel as soon as the minimum is met.
        /// </summary>
        bool AutoCloseOnMinimumModified = true;

        /// <summary>
        /// Button colours follow quantity: 0 uses NormalColor, 1 uses SelectionColor, and anything
        /// above 1 uses MultiSelectionColor.
        /// </summary>
        System.Windows.Media.Brush NormalColor = CalmeVia.Common.Theme.Neutral;
        System.Windows.Media.Brush SelectionColor = Common.Theme.Accent;
        System.Windows.Media.Brush MultiSelectionColor = CalmeVia.Common.Theme.AccentStrong;

        /// <summary>
        /// Takes the view model used for every ticket update and wires the hold timer once for the
        /// life of the control.
        /// </summary>
        public ModifierControl(TicketViewModel viewModel)
        {
            InitializeComponent();

            TicketViewModel = viewModel;
            // Assigns the control's WPF DataContext property, not the lookup field, so XAML
            // bindings resolve against the view model.
            DataContext = viewModel;


            // The timer ticks once a second while a modifier button is held down, and the first
            // tick counts as a long press.
            ModItemButtonDownTimeHandler.Tick += (ModItemButtonDownTimeHandler_Tick);
            ModItemButtonDownTimeHandler.Interval = new TimeSpan(0, 0, 1);
        
        }

        #region Methods - LoadModifiers
        public void LoadModifiers(Order order, bool AutoCloseOnMinimumModified)
        {
            // First-level entry point: edits order.OrderModifiers, with tabs taken from the
            // order's own portion.
            this.AutoCloseOnMinimumModified = AutoCloseOnMinimumModified;
            IsFirstLevelModification = true;
            ModifyingOrder = order;
            // ToList gives a separate list, so zero-quantity entries added while editing never
            // reach the order until the filtered list is assigned back.
            ModificationsList = order.OrderModifiers.ToList();
            // A portion that is not found still clears the tabs and sets the title, after which
            // GenerateModifierGroupTabs returns early.
            MenuItemPortion mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == order.MenuItemPortionId);
            GenerateModifierGroupTabs(mip);
        }

        public void LoadModifiers(Order order, OrderModifier orderModifier, bool AutoCloseOnMinimumModified)
        {
            // Second-level entry point: edits orderModifier.ChildOrdereModifiers, with tabs taken
            // from that modifier's own portion.
            this.AutoCloseOnMinimumModified = AutoCloseOnMinimumModified;
            IsFirstLevelModification = false;
            ModifyingOrder = order;
            ModifyingOrderModifier = orderModifier;
            ModificationsList = orderModifier.ChildOrdereModifiers.ToList();
            MenuItemPortion mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == orderModifier.MenuItemPortionId);
            GenerateModifierGroupTabs(mip);
        }
        #endregion


        #region Methods - Generate ModifierGroups Tabs Dynamically
        void GenerateModifierGroupTabs(MenuItemPortion mip)
        {
            // Fills in the portion's menuItem reference when it has not been loaded yet.
            if (mip != null && mip.menuItem == null)
            {
                mip.menuItem = db.menuItemsList.Where(x => x.Id == mip.MenuItemId).FirstOrDefault();
            }
            // With a null portion the title reads only "Modify: ".
            TxtItemName.Text = "Modify: " + mip?.DisplayName;

            // Old tabs are cleared before the null check so a reload never keeps the previous
            // item's groups.
            TabControlModifiers.Items.Clear();
            if (mip == null)
                return;

            // Each of the nine group slots adds a tab only when its id is above zero. Tabs keep
            // slot order, and an id that matches no group is skipped inside AddModifierGroupTab.
            if (mip.ModifierGroupId1 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId1).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId2 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId2).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId3 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId3).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId4 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId4).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId5 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId5).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId6 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId6).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId7 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId7).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId8 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId8).FirstOrDefault();
                AddModifierGroupTab(mg);
            }
            if (mip.ModifierGroupId9 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId9).FirstOrDefault();
                AddModifierGroupTab(mg);
            }

            // Tab selection and close-button state read the freshly built tabs and lists, so they
            // run last. With AutoCloseOnMinimumModified set, an item that already meets its
            // minimum closes the panel right after loading.
            SmartSelectTab();
            EnableDisableCloseButton();
        }

        void AddModifierGroupTab(ModifierGroup modifierGroup)
        {
            if (modifierGroup != null)
            {
                // The header is a non-focusable button, so a tap anywhere on the group name
                // selects the tab through ModGroupButton_Click.
                Button btn = new Button()
                {
                    Content = new TextBlock()
                    {
                        Text = modifierGroup.Name,
                        FontSize = 18,
                        TextWrapping = TextWrapping.Wrap
                    },
                    Background = Brushes.Transparent,
                    MinHeight=40,
                    Width = 100,
                    BorderThickness=new Thickness(0),
                    Focusable=false
                };
                btn.Click += ModGroupButton_Click;

                // Tag carries the group so SmartSelectTab and the clear methods can read a tab's
                // group without another lookup.
                TabItem tabItem = new TabItem()
                {
                    Header =new HeaderedContentControl() { Content= btn },
                    FontSize = modifierGroup.FontSize,
                    Background = Common.Theme.PanelAlt,
                    Tag = modifierGroup
                };
                // A resource reference resolves like a DynamicResource, so the style is taken from
                // the resources visible to the tab.
                tabItem.SetResourceReference(FrameworkElement.StyleProperty, "TabItemHeaderStyle");
                TabControlModifiers.Items.Add(tabItem);
                // Content is built after the tab is added. AddModifierGroupItems reads
                // ModificationsList, so LoadModifiers must set that list before this runs.
                AddModifierGroupItems(tabItem, modifierGroup);
            }
        }

        void SmartSelectTab()
        {
            // With no tabs there is nothing to select; with exactly one tab it is always selected.
            if (TabControlModifiers.Items.Count < 1)
                return;
            else if (TabControlModifiers.Items.Count == 1)
            {
                TabControlModifiers.SelectedIndex = 0;
                return;
            }
            else
            {
                // Every tab is checked, and each group with Min of at least 1 that is still short
                // overwrites the selection, so the last short group wins. For example, Size (Min
                // 1, added 0) followed by Side (Min 2, added 1) leaves Side selected. If no group
                // is short, the current selection stays.
                foreach (TabItem item in TabControlModifiers.Items)
                {
                    ModifierGroup mg = (item.Tag as ModifierGroup);
                    if (mg != null)
                    {
                        if (mg.Min >= 1)
                        {
                            int AddedCount = 0;
                            // Counts come from the order's or parent's live modifier list, which
                            // the add methods assign just before calling this, rather than from
                            // the working list.
                            if (IsFirstLevelModification)
                            { AddedCount = ModifyingOrder.OrderModifiers.Where(x => x.ModifierGroupId == mg.Id).Sum(x => x.Quantity); }
                            else
                            { AddedCount = ModifyingOrderModifier.ChildOrdereModifiers.Where(x => x.ModifierGroupId == mg.Id).Sum(x => x.Quantity); }

                            if (AddedCount < mg.Min)
                            {
                                TabControlModifiers.SelectedItem = item;
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region Methods - Generate ModifierGroup Items Dynamically
        void AddModifierGroupItems(TabItem tabItem, ModifierGroup modifierGroup)
        {
            Grid gridOuter = new Grid();
            // Row 0 is a 30-pixel status line, and row 1 takes the remaining height for the button
            // grid.
            gridOuter.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            gridOuter.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            int AddedCount;
            // Added sums the quantities of all working entries in this group; entries of 2 and 1
            // give "Added: 3".
            if (IsFirstLevelModification)
            { AddedCount = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id).Sum(x => x.Quantity); }
            else
            { AddedCount = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id).Sum(x => x.Quantity); }

            // This status TextBlock is stored in each button's content Tag, so the add methods can
            // refresh its Added count after a tap.
            TextBlock txtBlock = new TextBlock()
            {
                Text = string.Format("Min: {0}, Max: {1}, Added: {2}", modifierGroup.Min, modifierGroup.Max, AddedCount),
                Background = Common.Theme.PanelAlt,
                FontSize = 24,
                Foreground = CalmeVia.Common.Theme.Text,
                TextAlignment = TextAlignment.Center,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new Thickness(0)
            };
            gridOuter.Children.Add(txtBlock);



            Grid grid = new Grid();
            gridOuter.Children.Add(grid);
            Grid.SetRow(grid, 1);


            int RowCount, ColumnCount;
            {
                // Adds one row beyond the integer quotient: 7 items in 3 columns give 7/3+1 = 3
                // rows, and 6 items also give 3 rows with the last one empty. ColumnCount must be
                // above zero or the division throws.
                RowCount = (modifierGroup.ModifierGroupItems.Count / modifierGroup.ColumnCount) + 1;
                for (int i = 0; i < RowCount; i++)
                {
                    // Every row gets the group's fixed ButtonHeight, while the columns share the
                    // width equally.
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(modifierGroup.ButtonHeight) });
                }
            }

            for (int i = 0; i < modifierGroup.ColumnCount; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            // The same counters are reused as the current row and column while the buttons are
            // placed.
            RowCount = 0;
            ColumnCount = 0;

            foreach (ModifierGroupItem moditm in modifierGroup.ModifierGroupItems)
            {
                // Quantity is summed over every entry for this portion in this group, since an
                // item with child groups can have several entries.
                int Quantity = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id && x.MenuItemPortionId == moditm.MenuItemPortionId).Sum(x=>x.Quantity);

                // With Quantity 2, a name of Cheese and a price of 1.5, the text is "2 X Cheese "
                // followed by 1.50 on a new line (the formatting follows the current culture); a
                // price of 0 or less shows no price line.
                var ButtonContent = new TextBlock()
                {
                    Text = Quantity > 0 ? string.Format("{0} X {1} {2}",
                                                                        Quantity,
                                                                        moditm.Name,
                                                                        moditm.Price > 0 ? "\n" + moditm.Price.ToString("N2") : "")
                                        : moditm.Name + " " + (moditm.Price > 0 ? "\n" + moditm.Price.ToString("N2") : "")
                    ,
                    FontSize = modifierGroup.FontSize,
                    TextWrapping = System.Windows.TextWrapping.WrapWithOverflow
                    ,
                    Tag = txtBlock
                };


                FlexButton.FlexButton btn = new FlexButton.FlexButton()
                {
                    Content =                    ButtonContent
                    ,
                    ButtonColor = Quantity > 0 ? (Quantity == 1 ? this.SelectionColor : this.MultiSelectionColor) : this.NormalColor,
                    Tag = moditm,
                };
                // The preview mouse events start and stop the hold timer, and Click handles a
                // normal tap.
                btn.PreviewMouseDown += BtnModifierItem_PreviewMouseDown;
                btn.PreviewMouseUp += BtnModifierItem_PreviewMouseUp;
                btn.Click += BtnModifierItem_Click;

                grid.Children.Add(btn);
                Grid.SetRow(btn, RowCount);
                Grid.SetColumn(btn, ColumnCount);

                // Buttons fill left to right and wrap to the next row when the column count is
                // reached, so with 3 columns the fourth button lands at row 1, column 0.
                ColumnCount++;
                if (ColumnCount == modifierGroup.ColumnCount)
                {
                    ColumnCount = 0;
                    RowCount++;
                }

            }

            tabItem.Content = gridOuter;
        }

        private void BtnModifierItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button stops the timer, so a press shorter than the first tick is left
            // to the Click handler.
            Button_HoldingModifierItem = null;
            ModItemButtonDownTimeHandler.Stop();
        }

        private void BtnModifierItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each press clears the held flag and the second count, so an earlier long press does
            // not suppress this click.
            ModItemButton_Held = false;
            Button_HoldingModifierItem = sender as FlexButton.FlexButton;
            ModItemButton_HeldSeconds = 0;
            ModItemButtonDownTimeHandler.Start();
        }


        #region ModItemButtonDownTimeHandler
        /// <summary>
        /// Hold-tracking state shared by the preview mouse handlers, the timer tick and the click
        /// handler.
        /// </summary>
        FlexButton.FlexButton Button_HoldingModifierItem = null;
        int ModItemButton_HeldSeconds = 0;
        bool ModItemButton_Held = false;
        DispatcherTimer ModItemButtonDownTimeHandler = new DispatcherTimer();
        private void ModItemButtonDownTimeHandler_Tick(object sender, EventArgs e)
        {
            // With a one-second interval the first tick already reaches the threshold, so a hold
            // of about one second triggers the reset.
            ModItemButton_HeldSeconds++;
            if (ModItemButton_HeldSeconds >= 1)
            {
                ModItemButton_Held = true;
                // Stopping the timer here makes a long press fire only once, and the Held flag
                // then makes the following Click return early.
                ModItemButtonDownTimeHandler.Stop();
                // If the release has already nulled the button, there is nothing to reset.
                if (Button_HoldingModifierItem == null)
                    return;
                if (IsFirstLevelModification)
                    AddModifierToOrder(Button_HoldingModifierItem, true);
                else
                    AddModifierToModifier(Button_HoldingModifierItem, true);
            }
        }
        #endregion 

        private void BtnModifierItem_Click(object sender, RoutedEventArgs e)
        {
            // Skips the click raised on release after a long press, because the tick has already
            // reset the item.
            if (ModItemButton_Held)
                return;
            if (IsFirstLevelModification)
                AddModifierToOrder(sender);
            else
                AddModifierToModifier(sender);
        }

        #endregion


        #region Methods - FirstLevelModification
        void AddModifierToOrder(object sender, bool Reset = false)
        {
            // The button's Tag is the ModifierGroupItem set in AddModifierGroupItems; its group
            // and portion are looked up again from the lists.
            FlexButton.FlexButton btn = sender as FlexButton.FlexButton;
            ModifierGroupItem modifierGroupItem = btn.Tag as ModifierGroupItem;
            ModifierGroup modifierGroup = db.ModifierGroupsList.Where(x => x.Id == modifierGroupItem.ModifierGroupId).FirstOrDefault();
            MenuItemPortion mip = db.menuItemPortionsList.Where(x => x.Id == modifierGroupItem.MenuItemPortionId).FirstOrDefault();
            bool HasChild = false;
            // HasChild is true when the chosen portion has any of its own nine modifier group
            // slots set.
            if (mip != null)
            {
                if (mip.ModifierGroupId1 > 0 || mip.ModifierGroupId2 > 0 || mip.ModifierGroupId3 > 0 || mip.ModifierGroupId4 > 0 || mip.ModifierGroupId5 > 0 || mip.ModifierGroupId6 > 0 || mip.ModifierGroupId7 > 0 || mip.ModifierGroupId8 > 0 || mip.ModifierGroupId9 > 0)
                {
                    HasChild = true;
                }
            }

           
                // An existing entry for this group and portion is reused. A new zero-quantity
                // entry is added when none exists, or when the item has child groups, so each pick
                // of such an item gets its own entry that can hold its own child modifiers.
                OrderModifier om = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id && x.MenuItemPortionId == modifierGroupItem.MenuItemPortionId).FirstOrDefault();
                if (om == null)
                {
                    om = new OrderModifier()
                    {
                        ModifierGroupId = modifierGroup.Id,
                        ModifierGroupItemId = modifierGroupItem.Id,
                        MenuItemPortionId = modifierGroupItem.MenuItemPortionId,
                        ParentMenuItemPortionId = 0,
                        HasChildModifier = HasChild,
                        Quantity = 0,
                        Price = modifierGroupItem.Price
                    };
                    ModificationsList.Add(om);
                }
                else if (HasChild)
                {
                    om = new OrderModifier()
                    {
                        ModifierGroupId = modifierGroup.Id,
                        ModifierGroupItemId = modifierGroupItem.Id,
                        MenuItemPortionId = modifierGroupItem.MenuItemPortionId,
                        ParentMenuItemPortionId = 0,
                        HasChildModifier = HasChild,
                        Quantity = 0,
                        Price = modifierGroupItem.Price
                    };
                    ModificationsList.Add(om);
                }
            

            TextBlock mgTxtBlockHeader = ((btn.Content as TextBlock).Tag as TextBlock);
            // AddedCount is taken before the change and decides which branch runs.
            int AddedCount = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id).Sum(x => x.Quantity);

            // Reset (long press) zeroes the entry, restores the plain label and removes every
            // entry for this portion in the group, including the extra entries made for child
            // groups.
            if (Reset)
            {
                om.Quantity = 0;
                (btn.Content as TextBlock).Text = modifierGroupItem.Name + " " +
                                        (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                                : "");
                btn.ButtonColor = this.NormalColor;
                om.ChildOrdereModifiers.Clear();

                foreach (OrderModifier item in ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id && x.MenuItemPortionId == modifierGroupItem.MenuItemPortionId).ToList())
                {
                    ModificationsList.Remove(item);
                }
            }
            else if (AddedCount >= modifierGroup.Max)
            {
                // The group is full. With Max 1 the tap switches the choice like a radio button:
                // every entry in the group is zeroed and its buttons reset, then this item is set
                // to 1 and sent to the view model.
                if (modifierGroup.Max == 1)
                {
                    ClearOrderModification(modifierGroup);
                    om.Quantity = 1;
                    om.OrderModifierText = string.Format("{0} x {1}", modifierGroupItem.Name, om.Quantity);
                    (btn.Content as TextBlock).Text = string.Format("{0} X ", om.Quantity) + modifierGroupItem.Name + " " +
                                            (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                                    : "");
                    btn.ButtonColor = om.Quantity == 1 ? this.SelectionColor : this.MultiSelectionColor;

                    TicketViewModel.ModifyModifier(ModifyingOrder, om, true, AutoCloseOnMinimumModified);
                }
                else
                {
                    // With Max above 1, a tap on any item in a full group clears that item instead
                    // of adding. For example, with Max 3 and three added, tapping an item of
                    // quantity 1 drops it and the status shows Added: 2.
                    om.Quantity = 0;
                    (btn.Content as TextBlock).Text = modifierGroupItem.Name + " " +
                                            (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                                    : "");
                    btn.ButtonColor = this.NormalColor;

                    om.ChildOrdereModifiers.Clear();

                    foreach (OrderModifier item in ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id && x.MenuItemPortionId== modifierGroupItem.MenuItemPortionId).ToList())
                    {
                        ModificationsList.Remove(item);
                    }
                }
            }
            else
            {
                // Below Max the tap adds one to this entry and sends it to the view model.
                om.Quantity = om.Quantity + 1;
                // The label shows the total over all entries of this group item, while the colour
                // follows this entry's own quantity; two single-quantity entries show "2 X" in
                // SelectionColor.
                int OCount = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id && x.ModifierGroupItemId==modifierGroupItem.Id).Sum(x => x.Quantity);
                om.OrderModifierText = string.Format("{0} x {1}", modifierGroupItem.Name, om.Quantity);
                (btn.Content as TextBlock).Text = string.Format("{0} X ", OCount) + modifierGroupItem.Name + " " +
                                (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                        : "");
                btn.ButtonColor = om.Quantity == 1 ? this.SelectionColor : this.MultiSelectionColor;
                TicketViewModel.ModifyModifier(ModifyingOrder, om, true, AutoCloseOnMinimumModified);
            }

            // The status count is recomputed after the change so it matches the branch just taken.
            AddedCount = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id).Sum(x => x.Quantity);
            mgTxtBlockHeader.Text = string.Format("Min: {0}, Max: {1}, Added: {2}", modifierGroup.Min, modifierGroup.Max, AddedCount);

            // Only entries with quantity above zero are written to the order, and the same Ticket
            // object is read and assigned back to TicketModel around that write.
            Ticket tkt = TicketViewModel.TicketModel;
            ModifyingOrder.OrderModifiers = ModificationsList.Where(x => x.Quantity > 0).ToList();
            TicketViewModel.TicketModel = tkt;
            // Close-button state and tab selection run after the write-back, since both read the
            // order's modifiers.
            EnableDisableCloseButton();
            SmartSelectTab();
        }
        #endregion

        #region Methods - LastLevelModification
        void AddModifierToModifier(object sender, bool Reset = false)
        {
            // Second-level counterpart of AddModifierToOrder for ModifyingOrderModifier's
            // children. It does not call ModifyModifier on a tap and keeps a single entry per
            // portion.
            FlexButton.FlexButton btn = sender as FlexButton.FlexButton;
            ModifierGroupItem modifierGroupItem = btn.Tag as ModifierGroupItem;
            ModifierGroup modifierGroup = db.ModifierGroupsList.Where(x => x.Id == modifierGroupItem.ModifierGroupId).FirstOrDefault();

            // New entries record the parent modifier's portion as ParentMenuItemPortionId, which
            // ClearModifierModification filters on, and link back to the order.
            OrderModifier om = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id && x.MenuItemPortionId == modifierGroupItem.MenuItemPortionId).FirstOrDefault();
            if (om == null)
            {
                om = new OrderModifier()
                {
                    ModifierGroupId = modifierGroup.Id,
                    ModifierGroupItemId = modifierGroupItem.Id,
                    MenuItemPortionId = modifierGroupItem.MenuItemPortionId,
                    ParentMenuItemPortionId = ModifyingOrderModifier.MenuItemPortionId,
                    Order = ModifyingOrder,
                    Quantity = 0,
                    Price = modifierGroupItem.Price
                };
                ModificationsList.Add(om);
            }

            TextBlock mgTxtBlockHeader = ((btn.Content as TextBlock).Tag as TextBlock);
            int AddedCount = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id).Sum(x => x.Quantity);

            // Reset only zeroes the entry; it stays in the working list and is dropped on
            // write-back by the quantity filter.
            if (Reset)
            {
                om.Quantity = 0;
                (btn.Content as TextBlock).Text = modifierGroupItem.Name + " " +
                                        (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                                : "");
                btn.ButtonColor = this.NormalColor;
                om.ChildOrdereModifiers.Clear();
            }
            else if (AddedCount >= modifierGroup.Max)
            {
                // Max 1 swaps the choice among this parent's entries in the group, while a larger
                // Max clears the tapped item.
                if (modifierGroup.Max == 1)
                {
                    ClearModifierModification(modifierGroup, ModifyingOrderModifier.MenuItemPortionId);
                    om.Quantity = 1;
                    om.OrderModifierText = string.Format("{0} x {1}", modifierGroupItem.Name, om.Quantity);
                    (btn.Content as TextBlock).Text = string.Format("{0} X ", om.Quantity) + modifierGroupItem.Name + " " +
                                            (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                                    : "");
                    btn.ButtonColor = om.Quantity == 1 ? this.SelectionColor : this.MultiSelectionColor;
                }
                else
                {
                    om.Quantity = 0;
                    (btn.Content as TextBlock).Text = modifierGroupItem.Name + " " +
                                            (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                                    : "");
                    btn.ButtonColor = this.NormalColor;
                }

                // Both full-group branches clear the entry's child modifiers.
                om.ChildOrdereModifiers.Clear();
            }
            else
            {
                om.Quantity = om.Quantity + 1;
                om.OrderModifierText = string.Format("{0} x {1}", modifierGroupItem.Name, om.Quantity);
                (btn.Content as TextBlock).Text = string.Format("{0} X ", om.Quantity) + modifierGroupItem.Name + " " +
                                        (modifierGroupItem.Price > 0 ? "\n" + modifierGroupItem.Price.ToString("N2")
                                                                : "");
                btn.ButtonColor = om.Quantity == 1 ? this.SelectionColor : this.MultiSelectionColor;
            }

            AddedCount = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id).Sum(x => x.Quantity);
            mgTxtBlockHeader.Text = string.Format("Min: {0}, Max: {1}, Added: {2}", modifierGroup.Min, modifierGroup.Max, AddedCount);

            // Positive-quantity entries replace the parent's child list, and the same Ticket
            // object is then assigned back.
            var lstOrderModifiers = ModificationsList.Where(x => x.Quantity > 0).ToList();
            Ticket tkt = TicketViewModel.TicketModel;
            ModifyingOrderModifier.ChildOrdereModifiers = lstOrderModifiers;
            TicketViewModel.TicketModel = tkt;
            EnableDisableCloseButton();
            SmartSelectTab();
        }
        #endregion



        #region Methods - MISC
        /// <summary>
        /// Zeroes every working entry in the group and clears their children; the entries stay in
        /// the list and are filtered out on write-back.
        /// </summary>
        void ClearOrderModification(ModifierGroup modifierGroup)
        {
            var OrderModifiers = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id);

            foreach (var item in OrderModifiers)
            {
                item.Quantity = 0;
                item.ChildOrdereModifiers.Clear();
            }


            // Resets every button label and colour on the group's tab by walking the TabItem
            // content, then the outer grid, then the inner button grid.
            foreach (TabItem item in TabControlModifiers.Items)
            {
                if (item != null)
                {
                    if (item.Tag is ModifierGroup)
                    {
                        ModifierGroup mg = item.Tag as ModifierGroup;
                        // The type checks are exact, so only a plain Grid and a FlexButton match,
                        // and the status TextBlock in the outer grid is skipped.
                        if (mg.Id == modifierGroup.Id && item.Content.GetType() == typeof(Grid))
                        {
                            Grid gridOuter = item.Content as Grid;

                            foreach (var item2 in gridOuter.Children)
                            {
                                if (item2.GetType() == typeof(Grid))
                                {
                                    Grid grid = item2 as Grid;
                                    foreach (var item3 in grid.Children)
                                    {
                                        if (item3.GetType() == typeof(FlexButton.FlexButton))
                                        {
                                            FlexButton.FlexButton btn = item3 as FlexButton.FlexButton;
                                            ModifierGroupItem mitm = btn.Tag as ModifierGroupItem;
                                            (btn.Content as TextBlock).Text = mitm.Name +
                                                                    (mitm.Price > 0 ? "\n" + mitm.Price.ToString("N2")
                                                                                            : "");
                                            btn.ButtonColor = this.NormalColor;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        void ClearModifierModification(ModifierGroup modifierGroup, int ParentId)
        {
            // Works like ClearOrderModification, but only zeroes entries whose parent portion
            // matches ParentId; all button labels on the tab are still reset.
            var OrderModifiers = ModificationsList.Where(x => x.ModifierGroupId == modifierGroup.Id && x.ParentMenuItemPortionId == ParentId);

            foreach (var item in OrderModifiers)
            {
                item.Quantity = 0;
                item.ChildOrdereModifiers.Clear();
            }

            foreach (TabItem item in TabControlModifiers.Items)
            {
                if (item != null)
                {
                    if (item.Tag is ModifierGroup)
                    {
                        ModifierGroup mg = item.Tag as ModifierGroup;
                        if (mg.Id == modifierGroup.Id && item.Content.GetType() == typeof(Grid))
                        {
                            Grid gridOuter = item.Content as Grid;

                            foreach (var item2 in gridOuter.Children)
                            {
                                if (item2.GetType() == typeof(Grid))
                                {
                                    Grid grid = item2 as Grid;
                                    foreach (var item3 in grid.Children)
                                    {
                                        if (item3.GetType() == typeof(FlexButton.FlexButton))
                                        {
                                            FlexButton.FlexButton btn = item3 as FlexButton.FlexButton;
                                            ModifierGroupItem mitm = btn.Tag as ModifierGroupItem;
                                            (btn.Content as TextBlock).Text = mitm.Name +
                                                                    (mitm.Price > 0 ? "\n" + mitm.Price.ToString("N2")
                                                                                            : "");
                                            btn.ButtonColor = this.NormalColor;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion


        private void ModGroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Walks from the Button to its HeaderedContentControl, then to the TabItem that holds
            // it as header, and selects that tab.
            var btn = (sender as Button);
            ((btn.Parent as HeaderedContentControl).Parent as TabItem).IsSelected = true;
        }

        /// <summary>
        /// Enables the close button only when the ticket actions report the current order or parent
        /// modifier as minimally modified.
        /// </summary>
        public void EnableDisableCloseButton()
        {
            // At first level, IsFullyModified is called only for its effect of writing the first
            // unmet group into the close-button text; whether the button is enabled depends on
            // IsMinimumModified.
            if (IsFirstLevelModification)
            {
                IsFullyModified(ModificationsList);
                string errorMsg = "";
                if (TicketViewModel.ActionTickets.IsMinimumModified(ModifyingOrder, ref errorMsg))
                {
                    BtnClose.IsEnabled = true;
                    // The string tells the view model which panel to close.
                    if (AutoCloseOnMinimumModified)
                        TicketViewModel.CloseModificationPanel("OrderModifier");
                }
                else
                {
                    BtnClose.IsEnabled = false;

                }
            }
            else
            {
                // The second level uses the IsMinimumModified overload without an error message
                // and leaves the close-button text unchanged.
                if (TicketViewModel.ActionTickets.IsMinimumModified(ModifyingOrderModifier))
                {
                    BtnClose.IsEnabled = true;
                    if (AutoCloseOnMinimumModified)
                        TicketViewModel.CloseModificationPanel("ModifierItemModifier");

                }
                else
                {
                    BtnClose.IsEnabled = false;

                }
            }
        }

        /// <summary>
        /// Checks the current portion's nine group slots in order and stops at the first group the
        /// ticket actions report as not fully modified, writing "Modify: name, Min: n" to the close
        /// button and returning false.
        /// </summary>
        bool IsFullyModified(List<OrderModifier> om)
        {
            MenuItemPortion mip;
            if (IsFirstLevelModification)
            {
                mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == ModifyingOrder.MenuItemPortionId);
            }
            else
            {
                mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == ModifyingOrderModifier.MenuItemPortionId);
            }

            // With no portion there is nothing to check, so the result is reported as fully
            // modified.
            if (mip == null)
                return true;

            if (mip.ModifierGroupId1 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId1).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId2 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId2).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId3 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId3).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId4 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId4).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId5 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId5).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId6 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId6).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId7 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId7).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId8 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId8).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }
            if (mip.ModifierGroupId9 > 0)
            {
                ModifierGroup mg = db.ModifierGroupsList.Where(x => x.Id == mip.ModifierGroupId9).FirstOrDefault();
                if (!TicketViewModel.ActionTickets.IsSingleGroupFullyModified(mg, om))
                {
                    BtnCloseText.Text = string.Format("Modify: {0}, Min: {1}", mg.Name, mg.Min);
                    return false;
                }
            }

            return true;
        }

        private void BtnCancelModifierParent_Click(object sender, RoutedEventArgs e)
        {
            // At first level, cancelling drops the selected orders through the view model.
            if (IsFirstLevelModification)
            {
                TicketViewModel.CancelSelectedOrders();
                return;
            }

            // At second level, each order's direct modifiers are searched for the one being
            // edited, which is then removed before both modifier panels are collapsed. Leaving the
            // loops right after Remove keeps enumeration off the changed collection.
            foreach (Order item in TicketViewModel.OrdersList)
            {
                foreach (OrderModifier item2 in item.OrderModifiers)
                {
                    if (item2 == ModifyingOrderModifier)
                    {
                        item.OrderModifiers.Remove(item2);
                        TicketViewModel.ModifyItemModifyPanelVisibility = Visibility.Collapsed;     // close child modifier level panel
                        TicketViewModel.ModifyPanelVisibility = Visibility.Collapsed;               // close first level PANEL
                        TicketViewModel.RefreshScreen();
                        return;
                    }
                }
            }
        }
    }
}
