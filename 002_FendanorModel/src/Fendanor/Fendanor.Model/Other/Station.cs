/*
 * Holds a station's code, com and channel strings together with an integer range.
 */
namespace Fendanor.Model
{
   public class Station
    {
        public string code
        {
            get;
            set;
        }

        public string com
        {
            get;
            set;
        }

        public string channel
        {
            get;
            set;
        }

        public int range
        {
            get;
            set;
        }
    }
}
