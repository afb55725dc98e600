/*
 * Holds one user's account data: login id, password, name, mobile, state, rights, role, limit
 * money, several times, an acceptance flag, a Right list and a houses string.
 */
using System;
using System.Collections.Generic;

namespace Fendanor.Model
{
   public class UserInfo
    {
        public int id { get; set; }
        public string userId { get; set; }
        public string pwd { get; set; }
        public string userName { get; set; }
        public string mobile { get; set; }

        public int state { get; set; }

        public string rights { get; set; }

        public Role Role { get; set; }

        public decimal limitMoney { get; set; }

        /// <summary>
        /// Nullable, unlike beginTime and regTime, so a user can have no login time.
        /// </summary>
        public DateTime? loginTime { get; set; }

        public DateTime beginTime { get; set; }

        public DateTime regTime { get; set; }

        public bool isAccept { get; set; }

        public List<Right> RightList { get; set; }

        public string houses { get; set; }
    }
}
