/*
 * Manages psk_user accounts: lookup by name, enabling and disabling, password reset, creation and
 * login. Passwords are stored only as MD5Utils.encryption output. Login hashes the given password
 * the same way and compares the two strings. Methods return either a bool, or a string error key
 * where null means success. A successful login also publishes the user as Api's current user.
 */
using Telrerix.Api;
using Telrerix.Data.entity;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrerix.Data.dao
{
    public class UserDAO
    {
        public User GetByName(string arg)
        {
            // Exact name match. If several rows share a name, whichever row the query returns
            // first is used.
            List<User> list = DataHelp.getInstance().Client.Queryable<User>().Where(c => c.Name == arg).Take(1)
                .ToList();
            if (list.Count <= 0)
                return null;
            return list[0];
        }

        public List<User> GetAll(string arg)
        {
            ISugarQueryable<User> list = DataHelp.getInstance().Client.Queryable<User>();
            // A null or empty arg returns all users; otherwise only names containing arg.
            if (!string.IsNullOrEmpty(arg))
            {
                list.Where(c => c.Name.Contains(arg));
            }
            return list.ToList();
        }

        /// <summary>
        /// 更改用户状态
        /// </summary>
        /// <returns></returns>
        public bool ChangeUserState(string arg0)
        {
            SqlSugarClient ins = DataHelp.getInstance().Client;
            List<User> list = ins.Queryable<User>().Where(c => c.UserId.Equals(arg0)).Take(1)
            .ToList();
            if (list != null && list.Count > 0)
            {
                User model = list[0];
                // Flips between 1, the only state login accepts, and 0. Any value other than 1
                // becomes 1, so 2 turns into 1.
                model.State = model.State == 1 ? 0 : 1;
                // Writes every column of the loaded row back, matched by primary key.
                return ins.Updateable<User>(model).ExecuteCommand() > 0;
            }
            return false;
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool InitPasswords(string arg, string code)
        {
            SqlSugarClient ins = DataHelp.getInstance().Client;
            List<User> list = ins.Queryable<User>().Where(c => c.UserId.Equals(arg)).Take(1)
            .ToList();
            if (list != null && list.Count > 0)
            {
                User model = list[0];
                // code is trimmed before hashing while login hashes its password untrimmed, so a
                // code set with surrounding spaces works only when typed without them. A null code
                // throws.
                model.Passwords = MD5Utils.encryption(code.Trim());
                return ins.Updateable<User>(model).ExecuteCommand() > 0;
            }
            return false;
        }
        /// <summary>
        /// 添加新用户
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public string addNewUser(string arg)
        {
            // Name uniqueness is enforced here, not by the table. An existing name returns
            // err_004, the same key as a failed insert.
            User user = this.GetByName(arg);
            SqlSugarClient ins = DataHelp.getInstance().Client;
            if (user == null)
            {
                User model = new User();
                // Replaces the id the User constructor already generated; both are 32-character
                // GUIDs without dashes.
                model.UserId = Guid.NewGuid().ToString().Replace("-", "");
                model.Name = arg;
                model.State = 1;
                model.CreateTime = DateTime.Now;
                // New users start with a fixed default password, stored hashed.
                model.Passwords = Telrerix.Api.MD5Utils.encryption("123456");
                model.LastTime = DateTime.Now;
                if (ins.Saveable<User>(model).ExecuteCommand() != 1)
                {
                    return "err_004";
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return "err_004";
            }
        }

        public string login(string name, string pwd)
        {
            User user = this.GetByName(name);
            if (user != null)
            {
                // A disabled account is rejected with err_002 before the password is checked.
                if (user.State != 1)
                {
                    return "err_002";
                }
                string s = Telrerix.Api.MD5Utils.encryption(pwd);
                if (user.Passwords.Equals(s))
                {
                    // On success, the entity becomes the application's current user and null is
                    // returned.
                    Api.Api.getInstance().CurrentUser = user;
                    return null;
                }
                else
                {
                    // Unknown names and wrong passwords both give err_001, so the caller cannot
                    // tell them apart.
                    return "err_001";
                }
            }
            else
            {
                return "err_001";
            }
        }
    }
}
