/*
 * Join warning codes and messages as "code : message" pairs, separated by "&" or by new lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldaVel.Models.GatewayModels
{
    public static class ExtensionsMethods
    {
        public static string ToWarnings(this List<WarningModel> warning)
        {
            // An empty list yields an empty string; a null list makes Select throw.
            return string.Join("&", warning.Select(x => x.Code + " : " + x.Message));
        }

        public static string ToWarning(this List<WarningModel> warning)
        {
            return string.Join(Environment.NewLine, warning.Select(x => x.Code + " : " + x.Message));
        }
    }
}
