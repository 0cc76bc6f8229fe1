using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EvvaTra.Domain.Actions
{
    /// <summary>
    /// Lists the screens read again and again. Each is loaded from the database on its first read
    /// and kept until Clear(); a list that is set is kept as set.
    /// </summary>
    public static class StaticData
    {
        private static List<ModifierGroup> _modifierGroups;
        private static List<MenuItemPortion> _menuItemPortions;
        private static List<Compliment> _compliments;
        private static List<PaymentMode> _paymentModes;
        private static List<RevenueCenter> _revenueCenters;
        /// <summary>
        /// Tax template of each menu item read so far (null for an item without one).
        /// </summary>
        internal static Dictionary<int, TaxTemplate> itemTaxTemplates = new Dictionary<int, TaxTemplate>();

        public static List<ModifierGroup> modifierGroups
        {
            get { return _modifierGroups ?? (_modifierGroups = Load(db => db.ModifierGroupsList.ToList())); }
            set { _modifierGroups = value; }
        }

        /// <summary>
        /// Every portion, with its menu item loaded.
        /// </summary>
        public static List<MenuItemPortion> menuItemPortions
        {
            get { return _menuItemPortions ?? (_menuItemPortions = Load(db => db.menuItemPortionsList.Include(x => x.menuItem).ToList())); }
            set { _menuItemPortions = value; }
        }

        /// <summary>
        /// The active compliments.
        /// </summary>
        public static List<Compliment> compliments
        {
            get { return _compliments ?? (_compliments = Load(db => db.ComplimentsList.Where(x => x.IsActive).ToList())); }
            set { _compliments = value; }
        }

        /// <summary>
        /// The active payment modes.
        /// </summary>
        public static List<PaymentMode> paymentModes
        {
            get { return _paymentModes ?? (_paymentModes = Load(db => db.PaymentModesList.Where(x => x.IsActive).ToList())); }
            set { _paymentModes = value; }
        }

        /// <summary>
        /// Every revenue center, with its ticket types loaded.
        /// </summary>
        public static List<RevenueCenter> revenueCenters
        {
            get { return _revenueCenters ?? (_revenueCenters = Load(db => db.RevenueCentersList.Include(x => x.TicketTypes).ToList())); }
            set { _revenueCenters = value; }
        }

        /// <summary>
        /// Drops every list, so the next read loads it again.
        /// </summary>
        public static void Clear()
        {
            _modifierGroups = null;
            _menuItemPortions = null;
            _compliments = null;
            _paymentModes = null;
            _revenueCenters = null;
            lock (itemTaxTemplates) itemTaxTemplates.Clear();
        }

        internal static TaxTemplate GetItemTaxTemplate(int menuItemId)
        {
            lock (itemTaxTemplates)
            {
                TaxTemplate taxTemplate;
                if (!itemTaxTemplates.TryGetValue(menuItemId, out taxTemplate))
                {
                    taxTemplate = Load(db => db.menuItemsList.Where(x => x.Id == menuItemId).Select(x => x.taxTemplate).FirstOrDefault());
                    itemTaxTemplates[menuItemId] = taxTemplate;
                }
                return taxTemplate;
            }
        }

        private static T Load<T>(Func<DataContext, T> query)
        {
            using (DataContext db = new DataContext())
            {
                return query(db);
            }
        }
    }
}
