using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblScreenMenuCategories")]
    public class ScreenMenuCategory
    {
        /// <summary>
        /// Starts with an empty item set, so items can be added to a new category.
        /// </summary>
        public ScreenMenuCategory()
        {
            ScreenMenuItems = new HashSet<ScreenMenuItem>();
        }
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// This is the foreign key for ScreenMenu by EF's naming convention, so renaming either one
        /// breaks the pairing.
        /// </summary>
        public int ScreenMenuId { get; set; }
        public string Name { get; set; }
        public string ButtonText { get; set; }
        public string LocalButtonText { get; set; }
        public string ImagePath { get; set; }
        public int SortOrder { get; set; }
        public int ColumnCount { get; set; }
        public bool WrapText { get; set; }
        public int NumeratorType { get; set; }
        /// <summary>
        /// EF stores enFlatStyle as its number, so renumbering its members changes saved styles.
        /// The same holds for MenuItemButtonStyle.
        /// </summary>
        public enFlatStyle MainButtonStyle { get; set; }
        public string MainButtonBackColor { get; set; }
        public string MainButtonForeColor { get; set; }
        public string MainButtonActiveBackColor { get; set; }
        public string MainButtonActiveForeColor { get; set; }
        public int MainButtonHeight { get; set; }
        public double MainFontSize { get; set; }
        public enFlatStyle MenuItemButtonStyle { get; set; }
        public string MenuItemButtonBackColor { get; set; }
        public string MenuItemButtonForeColor { get; set; }
        public int MenuItemButtonHeight { get; set; }
        public double MenuItemFontSize { get; set; }

        public virtual ScreenMenu ScreenMenu { get; set; }
        /// <summary>
        /// Virtual, so EF can load the items lazily when a proxy is used.
        /// </summary>
        public virtual ICollection<ScreenMenuItem> ScreenMenuItems { get; set; }
    }
}
