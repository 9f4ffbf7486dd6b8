/*
 * Identifies a record by table name and integer ID. Its text form "Table:ID" comes from
 * ToStringWithTableName and is read back by Parse, and equality compares that same text.
 */
using System;

namespace MiriTro.ServerModels
{
	public class DataID
	{
		/// <summary>
		/// Shared value with a blank table and ID 0.
		/// </summary>
		public static readonly DataID Empty = new DataID("", 0);

		public int ID { get; set; }
		public string Table { get; set; }

		public DataID() { }
		public DataID(string table, int id)
		{
			Table = table;
			ID = id;
		}

		/// <summary>
		/// Gives only the number, so "Orders:5" and "Items:5" both print as "5".
		/// </summary>
		public override string ToString() => ID.ToString();
		

		public string ToStringWithTableName() => $"{Table}:{ID}";

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (!(obj is DataID))
				return false;

			// Compares the "Table:ID" forms trimmed and case-insensitively in the current culture,
			// so "Orders:5" equals " orders:5".
			return ToStringWithTableName().Trim().Equals((obj as DataID).ToStringWithTableName().Trim(), StringComparison.CurrentCultureIgnoreCase);
		}

		public override int GetHashCode() => HashCode.Combine(ID, StringComparer.CurrentCultureIgnoreCase.GetHashCode(Table?.TrimStart() ?? ""));
		
		/// <summary>
		/// Needs exactly one colon with an integer after it: "Orders:5" gives table Orders and ID
		/// 5, and ":5" gives an empty table. "a:b:1", "Orders:x" or blank text give null.
		/// </summary>
		public static DataID Parse(string dataID)
		{
			if (string.IsNullOrWhiteSpace(dataID)) { return null; }

			var parts = dataID.Split(':');
			if (parts.Length != 2) { return null; }

			if (!int.TryParse(parts[1], out int id))
				return null;


			return new DataID(parts[0], id);
		}
	}
}
