using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblScreenMenuItem")]
    public class ScreenMenuItem
    {
        [Key]
        public int Id { get; set; }
        public int ScreenMenuCategoryId { get; set; }
        /// <summary>
        /// A plain column: no navigation to MenuItem is declared.
        /// </summary>
        public int MenuItemId { get; set; }
        public string Name { get; set; }
        public string ButtonText { get; set; }
        public string LocalButtonText { get; set; }
        public string ImagePath { get; set; }
        public decimal Quantity { get; set; }
        public bool AutoSelect { get; set; }
        public enFlatStyle ButtonStyle { get; set; }
        public string ButtonBackColor { get; set; }
        public string ButtonForeColor { get; set; }
        public double FontSize { get; set; }

        public virtual ScreenMenuCategory ScreenMenuCategory { get; set; }
        /// <summary>
        /// Not created here: callers load the portions while this is null.
        /// </summary>
        public virtual ICollection<ScreenMenuItemPortion> screenMenuItemPortions { get; set; }
    }
}
