/*
 * Queries, saves and deletes psk_expression rows through the shared DataHelp client.
 */
using Telrerix.Api;
using Telrerix.Data.entity;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrerix.Data.dao
{
    public class ExpressionDAO
    {
        /// <summary>
        /// Matches the primary key ExpressionUUID rather than a name, and returns the first hit or
        /// null.
        /// </summary>
        public Expression GetByName(string arg)
        {
            List<Expression> list = DataHelp.getInstance().Client.Queryable<Expression>().Where(c => c.ExpressionUUID == arg).Take(1)
    .ToList();
            if (list.Count <= 0)
                return null;
            return list[0];
        }

        public List<Expression> GetAll(string arg)
        {
            ISugarQueryable<Expression> list = DataHelp.getInstance().Client.Queryable<Expression>();
            // A null or empty arg skips the Key filter, so every row is returned.
            if (!string.IsNullOrEmpty(arg))
            {
                list.Where(c => c.Key.Contains(arg));
            }
            return list.ToList();
        }

        public bool SaveAll(List<Expression> arg)
        {
            // Saveable inserts rows whose primary key is new and updates the rest; the result is
            // true when any row was affected.
            return DataHelp.getInstance().Client.Saveable<Expression>(arg).ExecuteCommand() > 0;
        }

        public bool delete(string arg)
        {
            // Deletes by primary key value; returns false when no row matched.
            return DataHelp.getInstance().Client.Deleteable<Expression>(arg).ExecuteCommand() > 0;
        }
    }
}
