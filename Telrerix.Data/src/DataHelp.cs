/*
 * Owns the application's SQLite database file in the working directory's access folder and hands
 * out SqlSugar clients and DAO instances for it. A lazily created singleton builds a new client on
 * every Client read. The first successful build creates the entity tables and runs the extra
 * schema statements, and the inited flag makes later builds skip that step. DAOs are created once
 * per type by reflection and cached. Copy and Restore move the whole database with SQLite's online
 * backup, and Restore can instead import one encoded result message through MessageConvertor.
 */
using Telrerix.Api;
using Telrerix.Data.convertor;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using Telrerix.Resource;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

namespace Telrerix.Data
{
    public class DataHelp
    {
        /// <summary>
        /// Singleton instance, created under Lock with a double check in getInstance.
        /// </summary>
        private static DataHelp ins = null;
        private static readonly object Lock = new object();

        /// <summary>
        /// Cache of DAO objects keyed by their type, filled by getDAO and guarded by locking this
        /// dictionary itself.
        /// </summary>
        private Dictionary<Type, object> daos = new Dictionary<Type, object>();
        private const int version = 3;
        /// <summary>
        /// Extra SQL run after the tables are created. The loop starts at index 3, so entries 0 to
        /// 2 are never executed. Index 3 creates the v_psk_result view that
        /// ItemResultDAO.GetListBySample reads, and IF NOT EXISTS lets it run again on every start
        /// without error.
        /// </summary>
        private string[] updates = new string[] { "", "", "",
            "CREATE VIEW IF NOT EXISTS v_psk_result AS SELECT * FROM psk_result" };

        /// <summary>
        /// Entity types whose tables InitTables creates or updates on first initialisation, in this
        /// order.
        /// </summary>
        private Type[] tables = new Type[]{
            typeof(Config),
            typeof(ItemResult),
            typeof(ItemResultRange),
            typeof(Expression),
            typeof(User),
            typeof(Sample),
            typeof(Unscramble)
        };

        /// <summary>
        /// Set only after every table was initialised without an exception; until then, each client
        /// build repeats the initialisation.
        /// </summary>
        private bool inited = false;
        /// <summary>
        /// Default length for string columns whose SugarColumn gives no Length, such as User.UserId
        /// and Unscramble.ID.
        /// </summary>
        private const int VARCHAR_LENGTH = 200;
        private string path;
        /// <summary>
        /// Builds one client straight away, so the schema is initialised when the singleton is
        /// first created.
        /// </summary>
        private DataHelp()
        {
            initSqlSugarClient();
        }

        public static DataHelp getInstance()
        {
            if (DataHelp.ins == null)
            {
                lock (DataHelp.Lock)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an instance.
                    if (DataHelp.ins == null)
                    {
                        DataHelp.ins = new DataHelp();
                    }
                }
            }
            return DataHelp.ins;
        }

        /// <summary>
        /// Each read builds a fresh SqlSugarClient rather than returning a cached one. With
        /// IsAutoCloseConnection, the connection is opened and closed around each command.
        /// </summary>
        public SqlSugarClient Client
        {
            get
            {
                return initSqlSugarClient();
            }
        }

        private SqlSugarClient initSqlSugarClient()
        {
            // The path is rebuilt from the current directory on every call, so changing the
            // working directory changes which file later clients open.
            path = Path.Combine(Directory.GetCurrentDirectory(), "access", "infos.ngdb");
            LogUtils.Info(this.GetType(), "用户数据库地址：" + path);
            if (!string.IsNullOrEmpty(path))
            {
                SqlSugarClient ins = new SqlSugarClient(new ConnectionConfig()
                {
                    ConnectionString = "Data Source=" + path,
                    DbType = DbType.Sqlite,
                    IsAutoCloseConnection = true,
                    InitKeyType = InitKeyType.Attribute,

                    IsShardSameThread = true //设为true相同线程是同一个SqlConnection
                });


                // Every statement is printed and logged before it runs; for parameters only their
                // names are logged, not their values.
                ins.Aop.OnLogExecuting = (sql, pars) =>  // SQL执行前
                {
                    Console.WriteLine(sql);
                    LogUtils.Info(this.GetType(), sql);
                    if (pars != null)
                    {
                        string s = Newtonsoft.Json.JsonConvert.SerializeObject(pars.Select(par => par.ParameterName));
                        LogUtils.Info(this.GetType(), s);
                    }
                };

                if (!this.inited)
                {
                    // If InitTables fails for one type, the client is returned at once with inited
                    // still false. The remaining types and the updates then wait for the next
                    // Client read.
                    foreach (Type t in tables)
                    {
                        try
                        {
                            ins.CodeFirst.SetStringDefaultLength(VARCHAR_LENGTH).InitTables(t);
                        }
                        catch (Exception e)
                        {
                            LogUtils.Error(this.GetType(), e);
                            return ins;
                        }
                    }
                    if (updates.Length >= 3)
                    {
                        for (int i = 3; i < updates.Length; i++)
                        {
                            object p = null;
                            if (!string.IsNullOrEmpty(updates[i]))
                            {
                                try
                                {
                                    LogUtils.Info(this.GetType(), updates[i]);
                                    // A failing statement is logged and skipped; it does not stop
                                    // later statements or prevent inited from being set.
                                    ins.Ado.ExecuteCommand(updates[i], p);
                                    LogUtils.Info(this.GetType(), "执行成功");
                                }
                                catch (Exception e)
                                {
                                    LogUtils.Info(this.GetType(), "执行失败");
                                    LogUtils.Error(this.GetType(), e);
                                }

                            }
                        }
                    }
                    this.inited = true;
                }
                return ins;
            }
            return null;
        }


        /// <summary>
        /// The dictionary indexer throws for a type not yet cached, and that exception becomes
        /// null. The DAO is then created by its full type name with its parameterless constructor,
        /// cached, and returned. Later calls return the same instance. Any other exception is
        /// logged and yields null.
        /// </summary>
        public object getDAO(Type type)
        {
            //analysers' receive threads ask for DAOs at the same time
            lock (this.daos)
            try
            {
                object dao = null;
                try
                {
                    dao = this.daos[type];
                }
                catch
                {
                    dao = null;
                }
                if (dao == null)
                {
                    dao = type.Assembly.CreateInstance(type.ToString());
                    this.daos.Add(type, dao);
                }
               
                return dao;
            }
            catch (Exception e)
            {
                LogUtils.Error(this.GetType(), e);
                return null;
            }
        }

        /// <summary>
        /// Typed wrapper over getDAO(Type); a null result passes through as null for reference
        /// types.
        /// </summary>
        public T getDAO<T>()
        {
            return (T)getDAO(typeof(T));
        }

        /// <summary>
        /// Copies the live database into destFile with SQLite's online backup, where -1 pages
        /// copies everything in one step. Returns true or throws, because nothing here catches
        /// errors.
        /// </summary>
        public bool Copy(string destFile)
        {
            string sourceFile = Path.Combine(Directory.GetCurrentDirectory(), "access", "infos.ngdb");
            using (SQLiteConnection sourceConn = new SQLiteConnection(
                string.Format(@"Data Source = {0}", sourceFile)))
            {
                using (SQLiteConnection destConn = new SQLiteConnection(
                    string.Format(@"Data Source = {0}", destFile)))
                {
                    sourceConn.Open();
                    destConn.Open();
                    sourceConn.BackupDatabase(destConn, "main", "main", -1, null, -1);
                }
            }
            return true;
        }
        /// <summary>
        /// Dispatches on the extension, ignoring case: "x.BAK" goes to RestoreDB, and anything
        /// else, including a file with no extension, goes to RestoreFile.
        /// </summary>
        public string Restore(string sourceFile)
        {
            string extension = Path.GetExtension(sourceFile);
            if (!string.IsNullOrEmpty(extension) && extension.ToLower().Equals(".bak"))
                return RestoreDB(sourceFile);
            return RestoreFile(sourceFile);
        }


        //反向备份（恢复）
        public string RestoreDB(string sourceFile)
        {
            // Same backup as Copy with the roles swapped: the given file overwrites the live
            // database's main schema. Returns the key opt_success whenever no exception is thrown.
            string destFile = Path.Combine(Directory.GetCurrentDirectory(), "access", "infos.ngdb");
            using (SQLiteConnection sourceConn = new SQLiteConnection(
                string.Format(@"Data Source = {0}", sourceFile)))
            {
                using (SQLiteConnection destConn = new SQLiteConnection(
                    string.Format(@"Data Source = {0}", destFile)))
                {
                    sourceConn.Open();
                    destConn.Open();
                    sourceConn.BackupDatabase(destConn, "main", "main", -1, null, -1);
                }
            }
            return "opt_success";
        }

        public string RestoreFile(string sourceFile)
        {
            // The file must contain base64 text. This read happens outside the try, so a read
            // error reaches the caller instead of becoming str101.
            string noEncoding = System.IO.File.ReadAllText(sourceFile);
            try
            {
                byte[] array = Convert.FromBase64String(noEncoding);
                // Drops the first byte and the last two, then decodes as GBK. For 10 decoded
                // bytes, indexes 1 to 7 are kept.
                string content = Encoding.GetEncoding("GBK").GetString(array.Skip(1).Take(array.Length - 3).ToArray());
                LogUtils.Warn(this.GetType(), "导入的文字：" + content);
                // The content is parsed with the local loopback address as its source IP, then
                // saved; if the save reports false, the failure key str101 is returned.
                Telrerix.Data.model.Result result = MessageConvertor.LisProtocal("127.0.0.1", content);
                if (!MessageConvertor.saveNewResult(result))
                    return "str101";
                // On success, the localized str100 text is filled with the parsed sample's
                // CreateTime. Any exception above is logged and also gives str101.
                return string.Format(MultiLanguage.TryFindResource("str100"), result.Sample.CreateTime);
            }
            catch (Exception e)
            {
                LogUtils.Error(this.GetType(), e);
                return "str101";
            }
        }
    }
}
