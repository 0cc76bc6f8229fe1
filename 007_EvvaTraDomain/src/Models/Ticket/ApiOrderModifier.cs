/*
 * A modifier group on an ApiOrderItem, keeping the source's ModifierId as a string, its name, Min
 * and Max, and its items in ApiOrderModifierItems. The constructor starts that set empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblApiOrderModifiers")]
    public class ApiOrderModifier
    {
        public ApiOrderModifier()
        {
            ApiOrderModifierItems = new HashSet<ApiOrderModifierItem>();
        }

        [Key]
        public int Id { get; set; }
        public string ModifierId { get; set; }
        public string ModifierName { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        /// <summary>
        /// Required foreign key to the owning ApiOrderItem.
        /// </summary>
        public int ApiOrderItemId { get; set; }
        public virtual ApiOrderItem ApiOrderItem { get; set; }        
        public virtual ICollection<ApiOrderModifierItem> ApiOrderModifierItems { get; set; }

    }
}
