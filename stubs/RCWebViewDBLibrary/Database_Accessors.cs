// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System;
using RCWebViewDBLibrary.Models;

namespace RCWebViewDBLibrary.Database_Accessors
{
    public interface IDatabaseAccessor : IDisposable
    {
        AdminConfigDataContext Database { get; }
    }

    public interface IDatabaseAccessorProvider
    {
        IDatabaseAccessor Get();
    }

    /// <summary>A connection to the service's database.</summary>
    public class DatabaseAccessor : IDatabaseAccessor
    {
        private AdminConfigDataContext database;

        public AdminConfigDataContext Database => database ?? (database = new AdminConfigDataContext());

        public void Dispose()
        {
            database?.Dispose();
        }
    }

    public class DatabaseAccessProvider : IDatabaseAccessorProvider
    {
        public IDatabaseAccessor Get()
        {
            return new DatabaseAccessor();
        }
    }

    public static partial class GeneralDBAccessor
    {
        /// <summary>Records an exception in the database's exception log.</summary>
        public static void InsertException(Exception exception)
        {
            JsonTableFile.Database.Insert(new { Date = DateTime.Now, exception.Message, Exception = exception.ToString() }, "ExceptionLog");
        }
    }
}
