/*
 * Declares a factory that opens an ISQLiteConnection for a database path, with storage of DateTime
 * as ticks off unless requested.
 */
using SQLite;

namespace Evrerel.SQLite
{
  public interface ISQLiteFactory
  {
    ISQLiteConnection CreateConnection(string databasePath, bool storeDateTimeAsTicks = false);
  }
}
