/*
 * Groups info, warning and error message lists with a status string; each list stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace TaldaVel.Models.GatewayModels
{
    public class ValidationResults
    {
        public List<InfoModel> InfoMessages { get; set; }
        public List<WarningModel> WarningMessages { get; set; }
        public List<ErrorModel> ErrorMessages { get; set; }
        public string Status { get; set; }
    }
}
