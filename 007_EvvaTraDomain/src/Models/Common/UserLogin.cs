/*
 * Pairs an employee id with a password string.
 */
namespace EvvaTra.Domain.Models.Common
{
    public class UserLogin
    {
        public int EmployeeId { get; set; }
        public string Password { get; set; }
    }
}
