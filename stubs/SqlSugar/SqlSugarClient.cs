// Stand-in for the SqlSugar ORM (not served here), over System.Data.SQLite: only the members that
// the project's files call, written from those callers. Tables come from the [SugarTable] and
// [SugarColumn] attributes; queries are translated to SQL with parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType { MySql, SqlServer, Sqlite, Oracle, PostgreSQL }

    public enum InitKeyType { Attribute, SystemTable }

    public enum OrderByType { Asc, Desc }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        /// <summary>
        /// This stub connects through System.Data.SQLite whatever DbType says, unlike SqlSugar,
        /// which picks its database provider from this value.
        /// </summary>
        public DbType DbType { get; set; }
        /// <summary>
        /// Each call here opens and closes its own connection whatever IsAutoCloseConnection says,
        /// unlike SqlSugar, which leaves the connection open when it is false.
        /// </summary>
        public bool IsAutoCloseConnection { get; set; }
        /// <summary>
        /// Keys always come from the attributes in this stub, as with InitKeyType.Attribute.
        /// SystemTable, which makes SqlSugar read keys from the database, is not honoured.
        /// </summary>
        public InitKeyType InitKeyType { get; set; }
        public bool IsShardSameThread { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName) { TableName = tableName; }
        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public string ColumnName { get; set; }
        public bool IsPrimaryKey { get; set; }
        public int Length { get; set; }
        public string ColumnDataType { get; set; }
        public bool IsIgnore { get; set; }
    }

    public class SugarParameter
    {
        public SugarParameter(string name, object value)
        {
            ParameterName = name.StartsWith("@") ? name : "@" + name;
            Value = value;
        }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class AopProvider
    {
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    }

    public class SqlSugarClient
    {
        public SqlSugarClient(ConnectionConfig config)
        {
            CurrentConnectionConfig = config;
            Aop = new AopProvider();
            Ado = new AdoProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        public ConnectionConfig CurrentConnectionConfig { get; }
        public AopProvider Aop { get; }
        public AdoProvider Ado { get; }
        public CodeFirstProvider CodeFirst { get; }

        public ISugarQueryable<T> Queryable<T>() where T : class, new() { return new SugarQueryable<T>(this); }

        public ISaveable<T> Saveable<T>(T entity) where T : class, new() { return new Saveable<T>(this, new List<T> { entity }); }

        public ISaveable<T> Saveable<T>(List<T> entities) where T : class, new() { return new Saveable<T>(this, entities); }

        public IUpdateable<T> Updateable<T>(T entity) where T : class, new() { return new Updateable<T>(this, entity); }

        public IDeleteable<T> Deleteable<T>() where T : class, new() { return new Deleteable<T>(this); }

        public IDeleteable<T> Deleteable<T>(object primaryKeyValue) where T : class, new() { return new Deleteable<T>(this, primaryKeyValue); }

        internal T Run<T>(string sql, SugarParameter[] pars, Func<SQLiteCommand, T> action)
        {
            Aop.OnLogExecuting?.Invoke(sql, pars);
            // each call has its own connection; one that finds the file locked by another thread's write waits for it
            using (var conn = new SQLiteConnection(CurrentConnectionConfig.ConnectionString + ";BusyTimeout=30000"))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.CommandTimeout = 30;
                    foreach (SugarParameter p in pars ?? new SugarParameter[0])
                        cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
                    return action(cmd);
                }
            }
        }
    }

    public class AdoProvider
    {
        private readonly SqlSugarClient client;
        internal AdoProvider(SqlSugarClient client) { this.client = client; }

        public int ExecuteCommand(string sql, object parameters)
        {
            // In this stub, an anonymous object or any argument that is not a SugarParameter array
            // gives no parameters. SqlSugar turns the object's properties into parameters.
            return ExecuteCommand(sql, parameters as SugarParameter[]);
        }

        public int ExecuteCommand(string sql, params SugarParameter[] parameters)
        {
            return client.Run(sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        public DataTable GetDataTable(string sql, params SugarParameter[] parameters)
        {
            return client.Run(sql, parameters, cmd =>
            {
                var table = new DataTable();
                using (var reader = cmd.ExecuteReader()) table.Load(reader);
                return table;
            });
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarClient client;
        private int stringLength = 255;
        internal CodeFirstProvider(SqlSugarClient client) { this.client = client; }

        public CodeFirstProvider SetStringDefaultLength(int length)
        {
            stringLength = length;
            return this;
        }

        /// <summary>Creates each entity's table from its attributes when it does not exist yet.</summary>
        public void InitTables(params Type[] entityTypes)
        {
            foreach (Type type in entityTypes)
            {
                EntityInfo info = EntityInfo.Of(type);
                string columns = string.Join(", ", info.Columns.Select(c => "[" + c.Name + "] " + SqlType(c)
                    + (c.IsPrimaryKey ? " PRIMARY KEY" : "")));
                // A table that already exists is left as it is here, while SqlSugar's InitTables
                // also adds the columns that the entity has and the table lacks.
                client.Ado.ExecuteCommand("CREATE TABLE IF NOT EXISTS [" + info.TableName + "] (" + columns + ")");
            }
        }

        private string SqlType(ColumnInfo c)
        {
            if (!string.IsNullOrEmpty(c.Attribute?.ColumnDataType)) return c.Attribute.ColumnDataType;
            Type t = Nullable.GetUnderlyingType(c.Property.PropertyType) ?? c.Property.PropertyType;
            if (t == typeof(string)) return "VARCHAR(" + (c.Attribute != null && c.Attribute.Length > 0 ? c.Attribute.Length : stringLength) + ")";
            if (t == typeof(DateTime)) return "DATETIME";
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return "REAL";
            if (t == typeof(bool)) return "BIT";
            return "INTEGER";
        }
    }

    internal class ColumnInfo
    {
        public PropertyInfo Property;
        public SugarColumn Attribute;
        public string Name;
        public bool IsPrimaryKey;
    }

    /// <summary>The table and column names of an entity type, read from its attributes.</summary>
    internal class EntityInfo
    {
        private static readonly Dictionary<Type, EntityInfo> cache = new Dictionary<Type, EntityInfo>();

        public string TableName;
        public List<ColumnInfo> Columns;
        public ColumnInfo PrimaryKey => Columns.FirstOrDefault(c => c.IsPrimaryKey);

        public static EntityInfo Of(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out EntityInfo info))
                {
                    info = new EntityInfo
                    {
                        TableName = type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name,
                        Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(p => p.CanRead && p.CanWrite)
                            .Select(p => new { p, a = p.GetCustomAttribute<SugarColumn>() })
                            .Where(x => x.a == null || !x.a.IsIgnore)
                            .Select(x => new ColumnInfo
                            {
                                Property = x.p,
                                Attribute = x.a,
                                Name = string.IsNullOrEmpty(x.a?.ColumnName) ? x.p.Name : x.a.ColumnName,
                                IsPrimaryKey = x.a != null && x.a.IsPrimaryKey
                            }).ToList()
                    };
                    cache[type] = info;
                }
                return info;
            }
        }

        public ColumnInfo Column(MemberInfo member)
        {
            return Columns.FirstOrDefault(c => c.Property.Name == member.Name)
                ?? throw new NotSupportedException("Not a mapped column: " + member.Name);
        }

        /// <summary>Reads the rows of a query into new entities; NULL leaves the property's default.</summary>
        public List<T> Read<T>(IDataReader reader) where T : new()
        {
            var list = new List<T>();
            while (reader.Read())
            {
                T item = new T();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    ColumnInfo col = Columns.FirstOrDefault(c => string.Equals(c.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                    object value = reader.GetValue(i);
                    if (col == null || value == null || value is DBNull) continue;
                    Type t = Nullable.GetUnderlyingType(col.Property.PropertyType) ?? col.Property.PropertyType;
                    if (t == typeof(DateTime) && value is string s)
                        value = DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                    col.Property.SetValue(item, t.IsInstanceOfType(value) ? value : Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture));
                }
                list.Add(item);
            }
            return list;
        }
    }
}
