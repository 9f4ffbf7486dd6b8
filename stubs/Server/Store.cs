// Replacement server: the SQLite database in the data folder, built from Data/schema.sql and
// Data/seed.sql on the first start; every value goes in as a parameter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Stubs.Server
{
    public class Store
    {
        private readonly string _connectionString;

        public Store(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var file = Path.Combine(dataFolder, "app.db");
            var exists = File.Exists(file);
            _connectionString = new SqliteConnectionStringBuilder { DataSource = file }.ToString();
            if (exists)
                return;
            foreach (var script in new[] { "schema.sql", "seed.sql" })
                Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", script)));
            // The seeded documents' files.
            var documents = Directory.CreateDirectory(Path.Combine(dataFolder, "edocs")).FullName;
            foreach (var document in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data", "edocs")))
                File.Copy(document, Path.Combine(documents, Path.GetFileName(document)));
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, IReadOnlyDictionary<string, object> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters ?? new Dictionary<string, object>())
                command.Parameters.AddWithValue(name.StartsWith("@") ? name : "@" + name, value ?? DBNull.Value);
            return command;
        }

        public static Dictionary<string, object> Args(params (string Name, object Value)[] values) => values.ToDictionary(v => v.Name, v => v.Value);

        public int Execute(string sql, IReadOnlyDictionary<string, object> parameters = null)
        {
            using var connection = Open();
            return Command(connection, sql, parameters).ExecuteNonQuery();
        }

        public object Scalar(string sql, IReadOnlyDictionary<string, object> parameters = null)
        {
            using var connection = Open();
            var value = Command(connection, sql, parameters).ExecuteScalar();
            return value is DBNull ? null : value;
        }

        /// <summary>The rows of a query, with its column names in order.</summary>
        public (List<string> Columns, List<object[]> Rows) Query(string sql, IReadOnlyDictionary<string, object> parameters = null)
        {
            using var connection = Open();
            using var reader = Command(connection, sql, parameters).ExecuteReader();
            var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
            }
            return (columns, rows);
        }

        public Dictionary<string, object> Row(string sql, IReadOnlyDictionary<string, object> parameters = null)
        {
            var (columns, rows) = Query(sql, parameters);
            return rows.Count == 0 ? null : columns.Select((c, i) => (c, rows[0][i])).ToDictionary(p => p.c, p => p.Item2, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>A table or column name taken from the form definitions, quoted for SQL.</summary>
        public static string Name(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    }
}
