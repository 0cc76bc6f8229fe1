/*
 * Header of a stock transaction with its TransType, voucher numbers, dates, branch, client and
 * parent references, production fields, totals, status flags and user names. Its TranDetail lines
 * are in TranDetails, which the constructor starts as an empty HashSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace EvvaTra.Domain.Models.Trans
{
    [Table("TblTranMas")]
    public class TranMas
    {
        public TranMas()
        {
            TranDetails = new HashSet<TranDetail>();
        }
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// The attribute points at the TransType navigation, so TransTypeId holds a TypeId. Code
        /// assigns that value, because key generation is off.
        /// </summary>
        [ForeignKey("TransType")]
        public int TransTypeId { get; set; }
        public int VchNo { get; set; }
        public string FullVchNo { get; set; }
        public DateTime DOB { get; set; }
        public DateTime TransactionDate { get; set; }
        public int BranchId { get; set; }
        /// <summary>
        /// RefBranchId, ClientId and ParentTrId have no navigation, so they are plain nullable
        /// columns with no foreign key check.
        /// </summary>
        public int? RefBranchId { get; set; }
        public int? ClientId { get; set; }
        public string RemitName { get; set; }
        public string Note { get; set; }
        public string RefNo { get; set; }
        public int? ParentTrId { get; set; }
        public int UsageReasonId { get; set; }
        /// <summary>
        /// Float totals keep about seven significant digits, as in TranDetail.
        /// </summary>
        public float TotalAmount { get; set; }
        public float TotalDiscount { get; set; }
        public float TotalAfterDiscount { get; set; }
        public float TotalTax { get; set; }
        public float TotalWithoutTax { get; set; }
        public float TotalWithTax { get; set; }
        public int ProductionItemId { get; set; }
        public int ProductionItemUnitId { get; set; }
        public float ProductionQty { get; set; }
        public bool IsVoid { get; set; }
        public bool IsPosted { get; set; }
        public bool IsClosed { get; set; }
        public string UserNameAdded { get; set; }
        public string UserNameModified { get; set; }
        public string UserNamePosted { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
            
        public virtual TransType TransType { get; set; }
        public virtual EvvaTra.Domain.Models.Config.UsageReason UsageReason { get; set; }
        public virtual ICollection<TranDetail> TranDetails { get; set; }
        
    }
}
