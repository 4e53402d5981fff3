// Stand-in for the SqlSugar ORM (not served here): queryable, save, update, delete and
// Expressionable, written from the project's callers. Where() and OrderBy() change the queryable
// they are called on, as the DAOs call them without using the return value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqlSugar
{
    public interface ISugarQueryable<T>
    {
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
        ISugarQueryable<T> OrderBy(string orderByFields);
        /// <summary>
        /// The limit is later written as LIMIT for every database, where SqlSugar writes each
        /// database's own syntax, such as TOP for SQL Server.
        /// </summary>
        ISugarQueryable<T> Take(int num);
        List<T> ToList();
        T InSingle(object pkValue);
    }

    public interface ISaveable<T> { int ExecuteCommand(); }

    public interface IUpdateable<T> { int ExecuteCommand(); }

    public interface IDeleteable<T>
    {
        IDeleteable<T> Where(Expression<Func<T, bool>> expression);
        int ExecuteCommand();
    }

    internal class SugarQueryable<T> : ISugarQueryable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;
        private readonly EntityInfo info = EntityInfo.Of(typeof(T));
        private readonly List<string> wheres = new List<string>();
        private readonly List<string> orders = new List<string>();
        private readonly List<SugarParameter> pars = new List<SugarParameter>();
        private int? take;

        public SugarQueryable(SqlSugarClient client) { this.client = client; }

        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            wheres.Add(new SqlTranslator(info, pars).Translate(expression.Body));
            return this;
        }

        public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            Expression body = expression.Body is UnaryExpression u ? u.Operand : expression.Body;
            // Only a single member access, possibly wrapped in a boxing conversion, is accepted;
            // any other lambda throws an InvalidCastException. SqlSugar also takes other forms,
            // such as an anonymous object naming several columns.
            orders.Add("[" + info.Column(((MemberExpression)body).Member).Name + "] " + (type == OrderByType.Desc ? "DESC" : "ASC"));
            return this;
        }

        public ISugarQueryable<T> OrderBy(string orderByFields)
        {
            orders.Add(orderByFields);
            return this;
        }

        public ISugarQueryable<T> Take(int num)
        {
            take = num;
            return this;
        }

        public List<T> ToList()
        {
            string sql = "SELECT * FROM [" + info.TableName + "]"
                + (wheres.Count > 0 ? " WHERE " + string.Join(" AND ", wheres) : "")
                + (orders.Count > 0 ? " ORDER BY " + string.Join(", ", orders) : "")
                + (take.HasValue ? " LIMIT " + take.Value : "");
            return client.Run(sql, pars.ToArray(), cmd => { using (var r = cmd.ExecuteReader()) return info.Read<T>(r); });
        }

        public T InSingle(object pkValue)
        {
            wheres.Add("[" + info.PrimaryKey.Name + "] = @pk");
            pars.Add(new SugarParameter("@pk", pkValue));
            take = 1;
            return ToList().FirstOrDefault();
        }
    }

    internal class Saveable<T> : ISaveable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;
        private readonly List<T> entities;
        public Saveable(SqlSugarClient client, List<T> entities) { this.client = client; this.entities = entities; }

        /// <summary>Inserts each entity, or replaces the row that has its primary key.</summary>
        public int ExecuteCommand()
        {
            EntityInfo info = EntityInfo.Of(typeof(T));
            // This writes SQLite's INSERT OR REPLACE, which deletes a row whose key conflicts and
            // inserts a new one in its place. SqlSugar's Saveable instead updates rows that
            // already exist and inserts the rest.
            string sql = "INSERT OR REPLACE INTO [" + info.TableName + "] (" + string.Join(", ", info.Columns.Select(c => "[" + c.Name + "]"))
                + ") VALUES (" + string.Join(", ", info.Columns.Select((c, i) => "@p" + i)) + ")";
            int count = 0;
            foreach (T entity in entities)
            {
                SugarParameter[] pars = info.Columns.Select((c, i) => new SugarParameter("@p" + i, c.Property.GetValue(entity))).ToArray();
                count += client.Ado.ExecuteCommand(sql, pars);
            }
            return count;
        }
    }

    internal class Updateable<T> : IUpdateable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;
        private readonly T entity;
        public Updateable(SqlSugarClient client, T entity) { this.client = client; this.entity = entity; }

        /// <summary>Updates every column of the row that has the entity's primary key.</summary>
        public int ExecuteCommand()
        {
            EntityInfo info = EntityInfo.Of(typeof(T));
            List<ColumnInfo> cols = info.Columns.Where(c => !c.IsPrimaryKey).ToList();
            string sql = "UPDATE [" + info.TableName + "] SET " + string.Join(", ", cols.Select((c, i) => "[" + c.Name + "] = @p" + i))
                + " WHERE [" + info.PrimaryKey.Name + "] = @pk";
            List<SugarParameter> pars = cols.Select((c, i) => new SugarParameter("@p" + i, c.Property.GetValue(entity))).ToList();
            pars.Add(new SugarParameter("@pk", info.PrimaryKey.Property.GetValue(entity)));
            return client.Ado.ExecuteCommand(sql, pars.ToArray());
        }
    }

    internal class Deleteable<T> : IDeleteable<T> where T : class, new()
    {
        private readonly SqlSugarClient client;
        private readonly EntityInfo info = EntityInfo.Of(typeof(T));
        private readonly List<string> wheres = new List<string>();
        private readonly List<SugarParameter> pars = new List<SugarParameter>();

        public Deleteable(SqlSugarClient client) { this.client = client; }

        /// <summary>Deletes only the row with this key: none for a null key, as "= NULL" matches no row.</summary>
        public Deleteable(SqlSugarClient client, object pkValue) : this(client)
        {
            wheres.Add("[" + info.PrimaryKey.Name + "] = @pk");
            pars.Add(new SugarParameter("@pk", pkValue));
        }

        public IDeleteable<T> Where(Expression<Func<T, bool>> expression)
        {
            wheres.Add(new SqlTranslator(info, pars).Translate(expression.Body));
            return this;
        }

        public int ExecuteCommand()
        {
            string sql = "DELETE FROM [" + info.TableName + "]" + (wheres.Count > 0 ? " WHERE " + string.Join(" AND ", wheres) : "");
            return client.Ado.ExecuteCommand(sql, pars.ToArray());
        }
    }

    public static class Expressionable
    {
        public static Expressionable<T> Create<T>() where T : class, new() { return new Expressionable<T>(); }
    }

    /// <summary>Joins conditions with AND into one lambda over a single parameter.</summary>
    public class Expressionable<T> where T : class, new()
    {
        private readonly ParameterExpression parameter = Expression.Parameter(typeof(T), "it");
        private Expression body;

        public Expressionable<T> And(Expression<Func<T, bool>> exp)
        {
            Expression rebound = new ParameterReplacer(exp.Parameters[0], parameter).Visit(exp.Body);
            body = body == null ? rebound : Expression.AndAlso(body, rebound);
            return this;
        }

        public Expressionable<T> AndIF(bool isAnd, Expression<Func<T, bool>> exp)
        {
            return isAnd ? And(exp) : this;
        }

        public Expression<Func<T, bool>> ToExpression()
        {
            return Expression.Lambda<Func<T, bool>>(body ?? Expression.Constant(true), parameter);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression from, to;
            public ParameterReplacer(ParameterExpression from, ParameterExpression to) { this.from = from; this.to = to; }
            protected override Expression VisitParameter(ParameterExpression node) { return node == from ? to : node; }
        }
    }
}
