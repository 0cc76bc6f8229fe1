/*
 * Wraps a menu item portion with its display text, built as code, a dash and name, plus the
 * portion name in brackets unless that name is empty or "Normal"; for example code 101, name Tea
 * and portion Large give "101 - Tea (Large)".
 */
using EvvaTra.Domain.Models.Menu;

namespace CalmeVia.SetupModule
{
    // One item in the page's combo lists - the portion plus the text shown.
    public class PortionChoice
    {
        public PortionChoice(MenuItemPortion portion)
        {
            Portion = portion;
            var name = portion.menuItem != null ? portion.menuItem.ItemName : "";
            var code = portion.menuItem != null ? portion.menuItem.ItemCode : "";
            Text = code + " - " + name + (string.IsNullOrEmpty(portion.PortionName) || portion.PortionName == "Normal"
                ? ""
                : (" (" + portion.PortionName + ")"));
        }

        public MenuItemPortion Portion { get; }
        public string Text { get; }
        /// <summary>
        /// Lets lists that have no item template show Text.
        /// </summary>
        public override string ToString() { return Text; }
    }
}
