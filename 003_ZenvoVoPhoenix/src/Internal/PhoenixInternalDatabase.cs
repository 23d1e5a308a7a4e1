/*
 * Keeps one process-wide SQLite connection for saving FlashUpdateRecord rows. The first read of
 * Database.Instance builds the object under a lock. The constructor opens the connection and
 * synchronously creates the table. It leaves the connection null when the library options disable
 * the database, when no location is set, or when setup throws. SaveFlashUpdateRecordAsync and
 * Dispose both check for that null, so a failed setup makes saving a no-op rather than an error.
 */
using System;
using System.IO;
using ZenvoVo.Core.Logging;
using SQLite;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvoVo.Phoenix.Internal
{
    internal class Database : IDisposable
    {
        private static readonly ILog Log = LogProvider.For<PhoenixPrinter>();
        private static readonly object Mutex = new object();
        private static Database s_instance = null;

        public static Database Instance
        {
            get
            {
                lock (Mutex)
                {
                    // The instance is created once and never replaced, so a skipped or failed
                    // setup stays in effect for the rest of the process, even if a location is set
                    // later.
                    if (s_instance == null)
                    {
                        Instance = new Database();
                    }

                    return s_instance;
                }
            }

            private set
            {
                lock (Mutex)
                {
                    s_instance = value;
                }
            }
        }

        private readonly SQLiteAsyncConnection _mConnection;

        private Database()
        {
            if (Library.IsDatabaseDisabled)
            {
                Log.Info("Library options have disabled internal database");
                return;
            }

            try
            {
                string path = Library.InternalDatabaseLocation;
                if (string.IsNullOrEmpty(path))
                {
                    // most likely init not called
                    Log.Warn("You forgot to call Init(), aborting database setup");
                    return;
                }

                // The folder that holds the database file is created before the connection opens
                // it.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The second argument makes sqlite-net store DateTime values, such as Timestamp,
                // as ticks.
                _mConnection = new SQLiteAsyncConnection(path, true);
                // Table creation is waited for, so that a record saved right after finds the table.
                _mConnection.CreateTableAsync<FlashUpdateRecord>().ContinueWith(results =>
                {
                    results.GetAwaiter().GetResult(); // a failed creation faults the wait below
                    Log.Info("Table created");
                }).Wait();

                Log.Info("Successfully connected to internal database");
            }
            catch (DllNotFoundException dllEx)
            {
                Log.ErrorException("Missing SQLlite DLL(s), cannot create database", dllEx);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to create database.", ex);
            }
        }

        public async Task SaveFlashUpdateRecordAsync(FlashUpdateRecord record)
        {
            // With no connection, the record is dropped silently and the returned task completes
            // at once.
            if (_mConnection == null)
            {
                return;
            }

            // ReSharper disable once AsyncConverter.AwaitTaskMustBeUsed
            await _mConnection.InsertAsync(record).ContinueWith(o =>
            {
                o.GetAwaiter().GetResult(); // a failed insert faults the returned task
                Log.Trace("Created new record: {0}", record.Id);
            });
        }

        public void Dispose()
        {
            _mConnection?.CloseAsync();
        }
    }

    internal class FlashUpdateRecord
    {
        public FlashUpdateRecord()
        {
            // Timestamp records local time when the record is built, not when it is saved.
            Timestamp = DateTime.Now;
        }

        /// <summary>
        /// sqlite-net assigns Id when the row is inserted, and the save method logs that value
        /// afterward.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public DateTime Timestamp { get; set; }

        public string UserName { get; set; }

        public string StartingFirmware { get; set; }

        public string RequestFirmwareName { get; set; }

        public string Result { get; set; }

        public double FlashTimeMs { get; set; }

        public string PhoenixSerialNumber { get; set; }

        public string PhoenixSecurityNumber { get; set; }
    }
}
