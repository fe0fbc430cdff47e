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

        /// <summary>Records now as the time the preference's backup last ran.</summary>
        public static void UpdateLastRan(AutoNetworkBackupPreference autoNetworkBackupPreference)
        {
            JsonTableFile.Database.Change<AutoNetworkBackupPreference>(rows => rows.First(row => row.Id == autoNetworkBackupPreference.Id).LastRan = DateTime.Now);
        }

        public static User GetAdminUser()
        {
            return JsonTableFile.Database.Rows<User>().FirstOrDefault(user => user.IsAdmin);
        }

        /// <summary>The devices of a system (the stand-in holds no offline or network filter: the backup asks for all).</summary>
        public static List<Device> GetDevicesForSystem(int systemId, bool offlineOnly, int networkNumber)
        {
            return JsonTableFile.Database.Rows<Device>().Where(device => device.SystemId == systemId).ToList();
        }

        public static Systems GetSystem(int systemId)
        {
            return JsonTableFile.Database.Rows<Systems>().First(system => system.Id == systemId);
        }
    }
}
