using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaTia.Tests
{
    /// <summary>
    /// A new SQLite file for each test, opened as the app opens its database; the loaders start
    /// their inserts without awaiting them, so counts are polled until they settle.
    /// </summary>
    static class TestDatabase
    {
        public static SQLiteAsyncConnection New()
        {
            string path = Path.Combine(Path.GetTempPath(), "norlatia-test-" + Guid.NewGuid().ToString("N") + ".db");
            return new SQLiteAsyncConnection(path, true);
        }

        public static async Task<int> WaitForCount(SQLiteAsyncConnection connection, string sql, int expected)
        {
            int count = -1;
            for (int i = 0; i < 400 && count != expected; i++)
            {
                if (i > 0)
                    await Task.Delay(50);
                count = await connection.ExecuteScalarAsync<int>(sql);
            }
            return count;
        }

        public static async Task<SQLiteAsyncConnection> WithRules()
        {
            var connection = New();
            await connection.CreateTableAsync<RulesInfo>();
            LocalFileReader.SaveMainRulesInDB(connection);
            Assert.Equal(121, await WaitForCount(connection, "select count(*) from RulesInfo", 121));
            return connection;
        }
    }
}
