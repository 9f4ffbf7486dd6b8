using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriTro.Managers
{
    /// <summary>
    /// Fields read from a push notification payload. Only keys starting with lanverix_ are kept,
    /// and each typed property stays null when its key is missing or does not parse as an int.
    /// </summary>
    public class LanveRixNotificationData
    {
        public int? ID { get; private set; }

        public string ServerID { get; private set; }

        public int? EmployeeID { get; private set; }

        public int? UnreadCount { get; private set; }

        public IReadOnlyDictionary<string, string> Items { get; private set; }

        private LanveRixNotificationData(IDictionary<string, string> data)
        {
            // Keys are matched without regard to case, so two payload keys that differ only in
            // case make ToDictionary throw.
            Items = data.Where(kvp => kvp.Key.StartsWith("lanverix_", StringComparison.CurrentCultureIgnoreCase))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);

            // For example lanverix_id "42" gives ID 42, while "abc" leaves ID null.
            if (Items.ContainsKey("lanverix_id") && int.TryParse(Items["lanverix_id"], out int id))
                ID = id;

            if (Items.ContainsKey("lanverix_serverid"))
                ServerID = Items["lanverix_serverid"];

            if (Items.ContainsKey("lanverix_employeeid") && int.TryParse(Items["lanverix_employeeid"], out int employeeID))
                EmployeeID = employeeID;

            if (Items.ContainsKey("lanverix_unreadcount") && int.TryParse(Items["lanverix_unreadcount"], out int unreadCount))
                UnreadCount = unreadCount;
        }

        /// <summary>
        /// A null payload gives null Data instead of an empty object, so callers must check Data
        /// before reading it.
        /// </summary>
        public static LanveRixNotificationData Create(IDictionary<string, string> data)
        {
            if (data == null) return null;

            return new LanveRixNotificationData(data);
        }
    }

    public class LanveRixNotification
    {
        public string Title { get; private set; }

        public string Body { get; private set; }

        public LanveRixNotificationData Data { get; private set; }

        public LanveRixNotification(string title, string body, IDictionary<string, string> data)
        {
            this.Title = title;
            this.Body = body;
            this.Data = LanveRixNotificationData.Create(data);
        }
    }
}
