using System;
using System.IO;
using SQLite;

namespace Challenger.Droid.BridgeClass
{
    public class SQLiteAndroid : ISQLite
    {
        /// <summary>
        /// The database file in the app's personal folder.
        /// </summary>
        static string DatabasePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Challenger.db3"); }
        }

        /// <summary>
        /// A new connection on each call: every caller closes and disposes the one it gets.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(DatabasePath);
        }

        /// <summary>
        /// Nothing stays open here: each caller closes its own connection.
        /// </summary>
        public void CloseConnection()
        {
        }

        public void DeleteDatabase()
        {
            File.Delete(DatabasePath);
        }
    }
}
