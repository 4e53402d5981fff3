/*
 * Reads, saves and deletes psk_unscramble low/high text pairs, whose ID combines a language with a
 * key.
 */
using Telrerix.Data.entity;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrerix.Data.dao
{
    public class UnscrambleDAO
    {
        public Unscramble GetByName(string arg)
        {
            // Matches the ID column, for example "en_k1" built from language "en" and key "k1";
            // returns null when absent.
            List<Unscramble> list = DataHelp.getInstance().Client.Queryable<Unscramble>().Where(c => c.ID == arg).Take(1)
    .ToList();
            if (list.Count <= 0)
                return null;
            return list[0];
        }

        public List<Unscramble> GetAll(string arg)
        {
            SqlSugarClient client = DataHelp.getInstance().Client;
            client.Queryable<Unscramble>();
            // Only rows whose Language equals arg exactly, sorted by Key.
            return client.Queryable<Unscramble>().Where(c=>c.Language ==arg).OrderBy(c=>c.Key).ToList();
        }

        public bool SaveAll(List<Unscramble> arg)
        {
            return DataHelp.getInstance().Client.Saveable<Unscramble>(arg).ExecuteCommand() > 0;
        }

        public bool Save(Unscramble arg)
        {
            // Single-row form of SaveAll: inserts or updates by ID.
            return DataHelp.getInstance().Client.Saveable<Unscramble>(arg).ExecuteCommand() > 0;
        }
        public bool delete(string arg)
        {
            // Deletes by ID; returns false when nothing matched.
            return DataHelp.getInstance().Client.Deleteable<Unscramble>(arg).ExecuteCommand() > 0;
        }
    }
}
