/*
 * Maps an account type in TblAccountTypes with a name, an enAccountType master type and a lock
 * flag.
 */
using EvvaTra.MyEnums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Accounts
{
    [Table("TblAccountTypes")]
    public class AccountType
    {
        public AccountType()
        {
            Accounts = new HashSet<Account>();
        }

        [Key]
        public int Id { get; set; }
        /// <summary>
        /// TypeId is separate from the Id key; Initilize sets TypeId 1 to 17 and leaves Id unset.
        /// </summary>
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public enAccountType MasterType { get; set; }
        public bool IsLocked { get; set; }

        public virtual ICollection<Account> Accounts { get; set; }
    }
}
