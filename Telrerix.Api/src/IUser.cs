/*
 * Read-only view of a user account: ID, name, password value, creation time and state.
 */
using System;

namespace Telrerix.Api
{
    public interface IUser
    {
        string UserId { get; }

        string Name { get; }

        string Passwords { get; }
         /**
         * 用户的创建时间
         */
        DateTime CreateTime { get; }

        int State { get; }
    }
}
