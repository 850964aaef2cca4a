/*
 * Hands out one shared factory, built on first access to Instance, whose only job is to open
 * SQLite connections for a given path.
 */
using SQLite;

namespace Evrerel.SQLite {
	public class SQLiteFactory : ISQLiteFactory
    {
        static ISQLiteFactory instance;
        public static ISQLiteFactory Instance {
            get {
                if (instance == null)
                    instance = new SQLiteFactory();
                return instance;
            }
        }

        /// <summary>
        /// Dates are stored as text unless the caller asks for ticks.
        /// </summary>
        public ISQLiteConnection CreateConnection(string databasePath, bool storeDateTimeAsTicks = false) {
            return new SQLiteConnection(databasePath, storeDateTimeAsTicks);
        }
    }
}
