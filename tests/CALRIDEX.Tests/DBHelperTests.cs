using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CALRIDEX.PRIRORIO.Core.DBHelper;
using CALRIDEX.PRIRORIO.Core.DBHelper.IBatisNet;
using Xunit;

namespace CALRIDEX.Tests
{
    /// <summary>Row of the test table KM, read through resultClass.</summary>
    public class DBHelperTestKm
    {
        public int ID { get; set; }
        public string KM_DM { get; set; }
        public string KM_MC { get; set; }
        public decimal JE { get; set; }
    }

    /// <summary>
    /// The data layer as the program uses it: the IBatisNet DBHelper over the SqlMap in TestMaps/, on an
    /// encrypted SQLite file with the connection string form of DB.cs (the program's statements are
    /// run by the ledger and server tests).
    /// </summary>
    public class DBHelperTests : IDisposable
    {
        private const string MapFile = "TestMaps/DBHelperTest.config";
        private readonly string dbFile = Path.Combine(Path.GetTempPath(), "dbhelper-" + Guid.NewGuid().ToString("N") + ".db");

        private IDBHelper NewHelper(string password = "test-key")
        {
            return new DBHelper(MapFile, "Data Source=" + this.dbFile + ";Version=3;Journal Mode=WAL;Password=" + password + ";");
        }

        private IDBHelper CreateTable()
        {
            IDBHelper helper = NewHelper();
            helper.ExecuteSQL("CREATE TABLE KM (ID INTEGER PRIMARY KEY, KM_DM TEXT NOT NULL UNIQUE, KM_MC TEXT, JE NUMERIC)");
            return helper;
        }

        private static Hashtable Km(string dm, string mc, decimal je)
        {
            return new Hashtable { { "KM_DM", dm }, { "KM_MC", mc }, { "JE", je } };
        }

        public void Dispose()
        {
            foreach (string suffix in new[] { "", "-wal", "-shm", ".copy", ".copy-wal", ".copy-shm" })
                File.Delete(this.dbFile + suffix);
        }

        [Fact]
        public void EncryptedFile_InsertQueryUpdateDelete()
        {
            IDBHelper db = CreateTable();

            Assert.Equal(1L, db.Insert("insertKm", Km("1001", "库存现金", 10.5m)));
            Assert.Equal(2L, db.Insert("insertKm", Km("1002", "银行存款", 200m)));

            var table = db.QueryForDataTable("getKm", null);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("银行存款", table.Rows[1]["KM_MC"]);

            Assert.Equal(1, db.Update("updateKmMc", new Hashtable { { "KM_DM", "1001" }, { "KM_MC", "现金" } }));
            IList<DBHelperTestKm> list = db.QueryForList<DBHelperTestKm>("getKm", null);
            Assert.Equal(new[] { "现金", "银行存款" }, new[] { list[0].KM_MC, list[1].KM_MC });
            Assert.Equal(10.5m, list[0].JE);
            Assert.Equal(2, list[1].ID);

            Assert.Equal(1, db.Delete("deleteKm", "1002"));
            Assert.Equal(1, db.QueryForObject<int>("countKm", null));

            db.ExecuteSQL("UPDATE KM SET JE = 1");
            // Every statement lets the file go: no log file is left beside it, and a copy of the file alone holds every row.
            Assert.False(File.Exists(this.dbFile + "-wal"));
            File.Copy(this.dbFile, this.dbFile + ".copy");
            Assert.Single(new DBHelper(MapFile, "Data Source=" + this.dbFile + ".copy;Password=test-key;").QueryForDataTable("getKm", null).Rows);

            // The file is encrypted: no SQLite header, and another key cannot read it.
            byte[] header = new byte[16];
            using (var stream = new FileStream(this.dbFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                stream.Read(header, 0, header.Length);
            Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(header));
            Assert.ThrowsAny<Exception>(() => NewHelper("wrong-key").QueryForDataTable("getKm", null));
        }

        [Fact]
        public async Task RolledBackTransaction_LeavesNothing_AndNextBeginDoesNotBlock()
        {
            IDBHelper db = CreateTable();
            db.BeginTransaction();
            db.Insert("insertKm", Km("1001", "库存现金", 1m));
            // Reads inside the transaction go through its session and see the uncommitted row.
            Assert.Single(db.QueryForDataTable("getKm", null).Rows);
            Assert.ThrowsAny<Exception>(() => db.Insert("insertKm", Km("1001", "重复", 2m)));
            db.RollbackTransaction();
            Assert.Equal(0, db.QueryForObject<int>("countKm", null));

            // A second helper on the same file gets the gate at once and commits.
            IDBHelper other = NewHelper();
            Task begin = Task.Run(() =>
            {
                other.BeginTransaction();
                other.Insert("insertKm", Km("1002", "银行存款", 3m));
                other.CommitTransaction();
            });
            Assert.True(await Task.WhenAny(begin, Task.Delay(TimeSpan.FromSeconds(10))) == begin, "BeginTransaction blocked after a rollback");
            await begin;
            Assert.Equal(1, db.QueryForObject<int>("countKm", null));
        }
    }
}
