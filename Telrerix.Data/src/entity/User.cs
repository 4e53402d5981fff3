/*
 * Account row in psk_user; implementing IUser lets it become Api's current user after login.
 */
using Telrerix.Api;
using SqlSugar;
using System;

namespace Telrerix.Data.entity
{
    /// <summary>
    /// 用户信息类
    /// </summary>
    [SugarTable("psk_user")]
    public class User : IUser
    {
        /// <summary>
        /// Each new instance gets a fresh 32-character id without dashes and State 1, the only
        /// state login accepts.
        /// </summary>
        public User()
        {
            this.UserId = Guid.NewGuid().ToString().Replace("-", "");
            this.State = 1;
        }
        /// <summary>
        /// pwd is stored as given. Login compares against MD5Utils.encryption output, so callers
        /// must pass an already hashed value.
        /// </summary>
        public User(string name,string pwd) : this()
        {
            this.Name = name;
            this.Passwords = pwd;
            this.CreateTime = DateTime.Now;
        }
        [SugarColumn(ColumnName = "UserId", IsPrimaryKey = true)]
        public string UserId { get; set; }

        [SugarColumn(ColumnName = "Name", Length = 100)]
        public string Name { get; set; }

        [SugarColumn(ColumnName = "Passwords", Length = 100)]
        public string Passwords { get; set; }

        [SugarColumn(ColumnName = "CreateTime")]
        public DateTime CreateTime { get; set; }

        [SugarColumn(ColumnName = "State")]
        public int State { get; set; }

        [SugarColumn(ColumnName = "LastTime")]
        public DateTime LastTime { get; set; }

        /// <summary>
        /// Ignored by SqlSugar, so it is never stored or loaded.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public string StateText { get; set; }

    }
}
