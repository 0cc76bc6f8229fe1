/*
 * Maps one rule of a print job to TblPrintJobMapings. For an eligible item group, an order state
 * and an order sub-state, the rule names a printer and a print template.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblPrintJobMapings")]
    public class PrintJobMaping
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The navigation is named EligibilityGroup but its type is EligibleItemGroup, so the
        /// ForeignKey attribute ties this id to it explicitly.
        /// </summary>
        [ForeignKey("EligibilityGroup")]
        public int EligibilityGroupId { get; set; }

        public int PrintJobId { get; set; }

        public int PrinterId { get; set; }

        public int PrintTemplateId { get; set; }

        public enOrderState OrderState { get; set; }

        public enOrderSubState OrderSubState { get; set; }


        public virtual PrintJob PrintJob { get; set; }

        public virtual EligibleItemGroup EligibilityGroup { get; set; } 
		
        public virtual Printer Printer { get; set; }

        public virtual PrintTemplate PrintTemplate { get; set; }
    }
}
