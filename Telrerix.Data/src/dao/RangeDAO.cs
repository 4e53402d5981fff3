/*
 * Lists, saves and deletes psk_range reference ranges through the shared DataHelp client.
 */
using Telrerix.Data.entity;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrerix.Data.dao
{
    public class RangeDAO
    {
        public List<ItemResultRange> GetAll(string arg)
        {
            ISugarQueryable<ItemResultRange> list = DataHelp.getInstance().Client.Queryable<ItemResultRange>();
            // A null or empty arg skips filtering; otherwise a row matches when either its Name or
            // its Tag contains arg.
            if (!string.IsNullOrEmpty(arg))
            {
                list.Where(c => c.Name.Contains(arg) || c.Tag.Contains(arg));
            }
            return list.ToList();
        }

        public bool SaveAll(List<ItemResultRange> arg)
        {
            return DataHelp.getInstance().Client.Saveable<ItemResultRange>(arg).ExecuteCommand() > 0;
        }

        public bool delete(string arg)
        {
            // Deletes by RangeUUID; returns false when nothing matched.
            return DataHelp.getInstance().Client.Deleteable<ItemResultRange>(arg).ExecuteCommand() > 0;
        }
    }
}
