/*
 * Records one material check as a mutable data object: its own id, the material id matId, two
 * integer counts storb and stora, the reson string, a user id and a DateTime. All are properties
 * over private fields with no checks.
 */
using System;

namespace Fendanor.Model
{
    public class MaterialCheckRecord
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _matId;
        public int matId
        {
            get { return _matId; }
            set { _matId = value; }
        }

        private int _storb;
        public int storb
        {
            get { return _storb; }
            set { _storb = value; }
        }

        private int _stora;
        public int stora
        {
            get { return _stora; }
            set { _stora = value; }
        }

        private string _reson;
        public string reson
        {
            get { return _reson; }
            set { _reson = value; }
        }

        private int _userId;
        public int userId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private DateTime _time;
        /// <summary>
        /// time is a non-nullable DateTime, so an unset record reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime time
        {
            get { return _time; }
            set { _time = value; }
        }
    }
}
