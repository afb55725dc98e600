/*
 * Stores one playhost row per houseId, holding the east, west, south, north, host, num and
 * limitNum values. Add, update, delete and read all go through MySqlHelper with parameters.
 * Update, delete and read find the row by houseId alone, so houseId serves as the key, but
 * AddPlayHost does not check whether a row for it already exists. Each write method returns true
 * when at least one row was affected.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fendanor.Model;

namespace Fendanor.Data
{
    public class PlayHostService
    {
        public bool AddPlayHost(PlayHost playHost)
        {
            string safeSql = "insert into playhost(houseId,east,west,south,north,host,num,limitNum) values(@houseId,@east,@west,@south,@north,@host,@num,@limitNum);";
            List<MySqlParameter> list = new List<MySqlParameter>();
            list.Add(new MySqlParameter("@houseId", playHost.houseId));
            list.Add(new MySqlParameter("@east", playHost.east));
            list.Add(new MySqlParameter("@west", playHost.west));
            list.Add(new MySqlParameter("@south", playHost.south));
            list.Add(new MySqlParameter("@north", playHost.north));
            list.Add(new MySqlParameter("@host", playHost.host));
            list.Add(new MySqlParameter("@num", playHost.num));
            list.Add(new MySqlParameter("@limitNum", playHost.limitNum));
            return MySqlHelper.ExecuteNonQuery(safeSql, list.ToArray()) > 0;
        }

        public bool UpdatePlayHost(PlayHost playHost)
        {
            // When no row has this houseId, zero rows are affected and the result is false, so an
            // update never creates a missing row.
            string safeSql = "update playhost set east=@east,west=@west,south=@south,north=@north,host=@host,num=@num,limitNum=@limitNum where houseId=@houseId;";
            List<MySqlParameter> list = new List<MySqlParameter>();
            list.Add(new MySqlParameter("@houseId", playHost.houseId));
            list.Add(new MySqlParameter("@east", playHost.east));
            list.Add(new MySqlParameter("@west", playHost.west));
            list.Add(new MySqlParameter("@south", playHost.south));
            list.Add(new MySqlParameter("@north", playHost.north));
            list.Add(new MySqlParameter("@host", playHost.host));
            list.Add(new MySqlParameter("@num", playHost.num));
            list.Add(new MySqlParameter("@limitNum", playHost.limitNum));
            return MySqlHelper.ExecuteNonQuery(safeSql, list.ToArray()) > 0;
        }

        public bool DeletePlayHost(string houseId)
        {
            // Returns false when no row matched houseId.
            string safeSql = "delete from playhost where houseId=@houseId;";
            List<MySqlParameter> list = new List<MySqlParameter>();
            list.Add(new MySqlParameter("@houseId", houseId));
            return MySqlHelper.ExecuteNonQuery(safeSql, list.ToArray()) > 0;
        }

        public PlayHost GetPlayHost(string houseId)
        {
            // A new PlayHost is returned even when no row matches, with houseId unset and the
            // other values as a fresh PlayHost has them, so callers cannot use a null check to
            // detect a missing row.
            PlayHost playHost = new PlayHost();
            string safeSql = "select * from playhost where houseId=@houseId;";
            List<MySqlParameter> list = new List<MySqlParameter>();
            list.Add(new MySqlParameter("@houseId", houseId));
            DataTable dt = MySqlHelper.ExecuteDataTable(safeSql, list.ToArray());
            // Only the first row is read. houseId is copied from the argument, not from the row.
            if (dt.Rows.Count > 0)
            {
                playHost.houseId = houseId;
                // Convert.ToInt32 throws if any of these columns holds NULL.
                playHost.east = Convert.ToInt32(dt.Rows[0]["east"]);
                playHost.west = Convert.ToInt32(dt.Rows[0]["west"]);
                playHost.south = Convert.ToInt32(dt.Rows[0]["south"]);
                playHost.north = Convert.ToInt32(dt.Rows[0]["north"]);
                playHost.host = Convert.ToInt32(dt.Rows[0]["host"]);
                playHost.num = Convert.ToInt32(dt.Rows[0]["num"]);
                playHost.limitNum = Convert.ToInt32(dt.Rows[0]["limitNum"]);
            }
            return playHost;
        }
    }
}
