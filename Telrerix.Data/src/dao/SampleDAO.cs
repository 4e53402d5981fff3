/*
 * Queries and saves sample records in psk_sample_info. It combines a filter built by the caller
 * with an optional window covering one calendar day, and returns the newest samples first.
 */
using Telrerix.Api;
using Telrerix.Data.entity;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrerix.Data.dao
{
    public class SampleDAO
    {
        public List<Sample> GetAll(DateTime? dt,Expressionable<Sample> exp)
        {
            // exp must be non-null, and it is changed in place: the day condition is added to the
            // caller's own Expressionable.
            if (dt.HasValue)
            {
                DateTime start = dt.Value;
                // The time of day is dropped: an input of 15:30 on any day yields the half-open
                // range from that midnight up to, but excluding, the next midnight.
                DateTime dtstart = new DateTime(start.Year, start.Month, start.Day);
                DateTime dtend = dtstart.AddDays(1);
                exp.AndIF(true, it => it.CreateTime >= dtstart && it.CreateTime < dtend);
            }
            ISugarQueryable<Sample> list = DataHelp.getInstance().Client.Queryable<Sample>();
            list.Where(exp.ToExpression());
            list.OrderBy(" CreateTime desc");
            return list.ToList();
        }
        public bool DeleteOldData(string id)
        {
            // Deletes by primary key InfoUUID; returns false when nothing matched.
            return DataHelp.getInstance().Client.Deleteable<Sample>().Where(c => c.InfoUUID == id).ExecuteCommand() > 0;
        }
        public Sample GetOne(string arg)
        {
            ISugarQueryable<Sample> list = DataHelp.getInstance().Client.Queryable<Sample>();
            // Looks up by InfoUUID, not by the SampleID column; returns null when there is no
            // match.
            list.Where(c => c.InfoUUID == arg);
            List<Sample> ll = list.Take(1).ToList();
            if (ll.Count <= 0)
                return null;
            return ll[0];
        }

        public bool SaveOne(Sample arg)
        {
            return DataHelp.getInstance().Client.Saveable<Sample>(arg).ExecuteCommand() > 0;
        }
    }
}
