/*
 * Per-branch settings for an external platform link: credentials and a category type. For each of
 * two separate syncs, products and availability, it also keeps the last sync time, a pending flag
 * and an interval in minutes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Jahez.DbTables
{
    [Table("TblDBJahezConfig")]
    public class DBJahezConfig
    {
        [Key]
        public int Id {get;set;}
        public int BranchId { get; set; }
        public int ProductTypeId { get; set; }        
        public string SecretKey { get; set; }
        public string AccessToken { get; set; }
        public string CategoryTypeId { get; set; }
        /// <summary>
        /// Both sync dates are non-nullable. EF's default datetime column can't hold DateTime's
        /// default value, so both must be set before saving.
        /// </summary>
        public DateTime SyncProductDateTime { get; set; }
        public DateTime SyncAvailabilityDateTime { get; set; }
        public bool IsPendingSyncProduct { get; set; }
        public bool IsPendingSyncAvailability { get; set; }
        public int SyncProductFrequancyInMinute { get; set; }
        public int SyncAvailabilityFrequancyInMinute { get; set; }

        
}
}
