// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System;
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Models;

namespace RCWebViewDBLibrary.Database_Accessors
{
    public static partial class GeneralDBAccessor
    {
        public static List<AutoNetworkBackupPreference> GetEnabledAutoBackups()
        {
            return JsonTableFile.Database.Rows<AutoNetworkBackupPreference>().Where(preference => preference.Enabled).ToList();
        }

        public static void UpdateLastRan(AutoNetworkBackupPreference autoNetworkBackupPreference)
        {
            throw new NotImplementedException();
        }

        public static User GetAdminUser()
        {
            throw new NotImplementedException();
        }

        public static List<Device> GetDevicesForSystem(int id, bool flag, int id2)
        {
            throw new NotImplementedException();
        }

        public static Systems GetSystem(int id)
        {
            throw new NotImplementedException();
        }
    }
}
