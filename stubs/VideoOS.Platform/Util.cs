// Stand-in for the hosts' VideoOS.Platform SDK: permission checks against StandInServer's denials.
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform.Util
{
    public static class SecurityAccess
    {
        /// <summary>The items on which the logged-in user holds the permission, in input order.</summary>
        public static List<Item> BuildPermissionList(List<Item> items, string permission)
        {
            return items.Where(item => !StandInServer.Instance.IsDenied(item.FQID.ObjectId, permission)).ToList();
        }
    }
}
