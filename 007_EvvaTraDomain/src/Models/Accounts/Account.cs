/*
 * Maps an account row in TblAccounts holding a code and two names; AccountTypeId links it to the
 * AccountType whose Accounts set lists it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Accounts
{
    [Table("TblAccounts")]
    public class Account
    {
        [Key]
        public int Id { get; set; }
        public int AccountTypeId { get; set; }
        public string AccCode { get; set; }
        public string AccName { get; set; }
        public string AccNameLocal { get; set; }

        public virtual AccountType AccountType { get; set; }
    }
}
