/*
 * Holds process-wide shared state (the logged-in user, a selected ID and a selected date-time) in
 * one lazily created instance that is reached only through getInstance.
 */
using System;

namespace Telrerix.Api
{
    /**
     * 
     * Api 接口，放置一些公共的资源
     */
    public class Api
    {
        /**
         * 防止外部对本类初始化
         */
        private Api() {
            // The selected date-time starts as the moment the instance is built.
            SelectedDateTime = DateTime.Now;
        }

        private static Api ins = null;

        private static readonly object Lock = new object();

        public static Api getInstance()
        {
            if (ins == null)
            {
                lock (Lock)
                {
                    // Checked again inside the lock because another thread may have created the
                    // instance while this one waited.
                    if (ins == null)
                    {
                        ins = new Api();
                    }
                }
            }
            return ins;
        }

        /**
         * 当前登录的用户
         */
        public IUser CurrentUser { get; set; }

        public string SelectedID { get; set; }

        public DateTime? SelectedDateTime { get; set; }
    }
}
