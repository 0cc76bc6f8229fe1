/*
 * Decides which menu item portions the current branch and screen offer, and at what price. Branch
 * rules are held in one static dictionary keyed by portion id, which Load fills from the database
 * and Set fills from a supplied list; every check reads that dictionary. Offered combines it with
 * the screen rules passed in, skips portions that either source hides and prices the rest through
 * PriceOf. A portion with no rule of either kind is offered at its own price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;

namespace CalmeVia.Common
{
    /// <summary>
    /// A portion the cashier may order on the current screen, with its effective price.
    /// </summary>
    public sealed class PricedPortion
    {
        public PricedPortion(MenuItemPortion portion, decimal price)
        {
            Portion = portion;
            Price = price;
        }

        public MenuItemPortion Portion { get; }
        public decimal Price { get; }
    }

    /// <summary>
    /// Portion visibility and price rules. Price precedence:
    /// screen override &gt; branch price &gt; portion price.
    /// Visibility: branch not specified or visible,
    /// screen not specified or visible.
    /// </summary>
    public static class PortionRules
    {
        public const string Table = "TblBranchMenuItemPortions";

        /// <summary>
        /// The table is created only when absent, so running this again does nothing. The primary
        /// key allows one row per branch and portion, and new rows default to visible, no branch
        /// price and a branch price of 0.
        /// </summary>
        public const string CreateTableSql = "IF OBJECT_ID(N'dbo.TblBranchMenuItemPortions', N'U') IS NULL CREATE TABLE dbo.TblBranchMenuItemPortions (BranchId int NOT NULL, MenuItemPortionId int NOT NULL, IsVisible bit NOT NULL CONSTRAINT DF_TblBranchMenuItemPortions_IsVisible DEFAULT 1, UseBranchPrice bit NOT NULL CONSTRAINT DF_TblBranchMenuItemPortions_UseBranchPrice DEFAULT 0, BranchPrice decimal(18,2) NOT NULL CONSTRAINT DF_TblBranchMenuItemPortions_BranchPrice DEFAULT 0, CONSTRAINT PK_TblBranchMenuItemPortions PRIMARY KEY (BranchId, MenuItemPortionId))";

        public class BranchRule
        {
            public int MenuItemPortionId { get; set; }
            public bool IsVisible { get; set; }
            public bool UseBranchPrice { get; set; }
            public decimal BranchPrice { get; set; }
        }

        /// <summary>
        /// Load and Set replace this dictionary as a whole rather than editing it. Until one of
        /// them runs it is empty, and every portion counts as visible at its own price.
        /// </summary>
        private static Dictionary<int, BranchRule> rules = new Dictionary<int, BranchRule>();

        public static void Load(DataContext db, int branchId)
        {
            try
            {
                // For a portion id that appears more than once, the first row is kept; the table's
                // primary key already makes ids unique within a branch.
                rules = db.Database.SqlQuery<BranchRule>(
                        "SELECT MenuItemPortionId, IsVisible, UseBranchPrice, BranchPrice FROM dbo.TblBranchMenuItemPortions WHERE BranchId = @p0", branchId)
                    .ToList()
                    .GroupBy(x => x.MenuItemPortionId)
                    .ToDictionary(g => g.Key, g => g.First());
            }
            catch (Exception ex)
            {
                // On failure the rules are emptied, so the branch falls back to showing every
                // portion at its stored price.
                Logger.Error(ex, "Loading branch portion rules failed");
                rules = new Dictionary<int, BranchRule>();
            }
        }

        public static void Set(IEnumerable<BranchRule> branchRules)
        {
            // A null list clears all rules.
            rules = (branchRules ?? Enumerable.Empty<BranchRule>())
                .GroupBy(x => x.MenuItemPortionId)
                .ToDictionary(g => g.Key, g => g.First());
        }

        public static bool BranchAllows(int menuItemPortionId)
        {
            BranchRule rule;
            // A portion with no rule is allowed; only a rule whose IsVisible is false hides it.
            return !rules.TryGetValue(menuItemPortionId, out rule) || rule.IsVisible;
        }

        public static bool BranchAllowsItem(MenuItem item)
        {
            // A null item or null portion list gives false, and one allowed portion is enough for
            // true.
            return item?.menuItemPortions != null
                && item.menuItemPortions.Any(p => BranchAllows(p.Id));
        }

        public static List<PricedPortion> Offered(
            MenuItem item, IEnumerable<ScreenMenuItemPortion> menuRules)
        {
            var offered = new List<PricedPortion>();
            if (item?.menuItemPortions == null)
            {
                return offered;
            }

            var rulesList = menuRules != null
                ? menuRules.ToList()
                : new List<ScreenMenuItemPortion>();

            foreach (var portion in item.menuItemPortions)
            {
                // Only the first screen rule found for a portion id is used.
                var rule = rulesList.FirstOrDefault(x => x.MenuItemPortionId == portion.Id);
                if (!BranchAllows(portion.Id) || (rule != null && !rule.IsVisible))
                {
                    continue;
                }
                offered.Add(new PricedPortion(portion, PriceOf(portion, rule)));
            }
            return offered;
        }

        public static decimal PriceOf(MenuItemPortion portion, ScreenMenuItemPortion menuRule)
        {
            // Worked example: take a portion price of 10, a visible branch rule with
            // UseBranchPrice and 8, and a screen rule with UseMenuPrice and 7. This gives 7.
            // Without the screen rule it gives 8, and with the branch rule hidden or
            // UseBranchPrice off it gives 10.
            if (menuRule != null && menuRule.UseMenuPrice)
            {
                return menuRule.MenuPrice;
            }
            BranchRule rule;
            if (rules.TryGetValue(portion.Id, out rule)
                && rule.IsVisible && rule.UseBranchPrice)
            {
                return rule.BranchPrice;
            }
            return portion.Price;
        }
    }
}
