using SQLite;

namespace Challenger
{
    /// <summary>
    /// Contract that hands out a sqlite-net SQLiteConnection, closes it, or deletes the database.
    /// </summary>
    public interface ISQLite
    {
        void CloseConnection();
        SQLiteConnection GetConnection();
        void DeleteDatabase();
    }
}
