/*
 * Turns a list of list items back into the plain list of the Application objects they wrap.
 */
using System.Collections.Generic;
using QUALAREN.DataTypes;
using Nornevik.Util;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public static class ApplicationListSourceExtension
    {
        public static List<Application> ToList(this List<ApplicationListItem> applications)
        {
            var apps = new List<Application>();
            // The items are walked in order, so the result keeps their order.
            applications.ForEach(a => apps.Add(a.Application));
            return apps;
        }
    }
}
