// Stand-in for the SQL Server database that the maker's RCWebViewDBLibrary and Reliable persistence libraries
// reach, and for the controllers' store behind DaldaTo: a JSON file holding one array of rows per table,
// named by an appSettings key. The file is read again whenever it has changed and each change is written back at once.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RCWebViewDBLibrary
{
    public class JsonTableFile
    {
        private readonly object locker = new object();
        private JObject tables;
        private DateTime readWriteTime;

        public JsonTableFile(string settingName)
        {
            FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[settingName] ?? settingName + ".json");
        }

        /// <summary>The service's database (appSettings "DatabaseFile").</summary>
        public static JsonTableFile Database { get; } = new JsonTableFile("DatabaseFile");

        /// <summary>The controllers behind the RC-WebView service (appSettings "ControllersFile").</summary>
        public static JsonTableFile Controllers { get; } = new JsonTableFile("ControllersFile");

        public string FilePath { get; set; }

        /// <summary>Reads a copy of the rows of a table (by default the one named as the row type).</summary>
        public List<T> Rows<T>(string table = null)
        {
            lock (locker)
            {
                return Table(table ?? typeof(T).Name).ToObject<List<T>>();
            }
        }

        /// <summary>Changes the rows of a table and writes the file.</summary>
        public void Change<T>(Action<List<T>> change, string table = null)
        {
            lock (locker)
            {
                table = table ?? typeof(T).Name;
                var rows = Table(table).ToObject<List<T>>();
                change(rows);
                tables[table] = JArray.FromObject(rows);
                Write();
            }
        }

        /// <summary>Adds a row, numbering it when its Id is missing or 0, writes the file and returns the Id.</summary>
        public int Insert(object row, string table = null)
        {
            lock (locker)
            {
                var rows = Table(table ?? row.GetType().Name);
                var added = JObject.FromObject(row);
                if ((int?)added["Id"] == null || (int)added["Id"] == 0)
                {
                    added["Id"] = rows.Select(existing => (int?)existing["Id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                }
                rows.Add(added);
                Write();
                return (int)added["Id"];
            }
        }

        private JArray Table(string name)
        {
            if (tables == null || !File.Exists(FilePath) || File.GetLastWriteTimeUtc(FilePath) != readWriteTime)
            {
                tables = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                readWriteTime = File.Exists(FilePath) ? File.GetLastWriteTimeUtc(FilePath) : DateTime.MinValue;
            }
            if (!(tables[name] is JArray rows))
            {
                rows = new JArray();
                tables[name] = rows;
            }
            return rows;
        }

        private void Write()
        {
            File.WriteAllText(FilePath, tables.ToString(Formatting.Indented));
            readWriteTime = File.GetLastWriteTimeUtc(FilePath);
        }
    }
}
