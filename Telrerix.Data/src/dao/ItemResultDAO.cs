/*
 * Reads and writes per-item results in psk_result. Lists are read through the v_psk_result view
 * that DataHelp creates at startup.
 */
using Telrerix.Api;
using Telrerix.Data.entity;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Telrerix.Data.dao
{
    public class ItemResultDAO
    {
        public DataTable GetListBySample(string arg)
        {
            // The name id binds to @id in the query below, so the sample id is passed as a
            // parameter rather than placed in the SQL text.
            SugarParameter[] lsp = new SugarParameter[] { new SugarParameter("id", arg) };
            // Returns an untyped DataTable with the eight listed columns, ordered by Seq
            // ascending.
            return DataHelp.getInstance().Client.Ado.GetDataTable("select ResultUUID ,Tag ,TagName ,Seq,Range,Trend,Result,Util " +
                " from v_psk_result where SampleID = @id order by seq asc", lsp);
        }

        public bool SaveOrUpdate(List<ItemResult> list)
        {
            return DataHelp.getInstance().Client.Saveable<ItemResult>(list).ExecuteCommand() > 0;
        }
        public bool DeleteOldData(string id)
        {
            // Removes every result row for one SampleID; returns false when there were none.
            return DataHelp.getInstance().Client.Deleteable<ItemResult>().Where(c => c.SampleID == id).ExecuteCommand() > 0;
        }
        /// <summary>
        /// 根据主键获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ItemResult GetOne(string id)
        {
            return DataHelp.getInstance().Client.Queryable<ItemResult>().InSingle(id);
        }
    }
}
