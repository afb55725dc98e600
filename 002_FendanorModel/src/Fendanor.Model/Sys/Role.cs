/*
 * Pairs a role id and name with a rights string.
 */
namespace Fendanor.Model
{
   public class Role
    {
        public int id { get; set; }
        public string name { get; set; }
        public string rights { get; set; }
    }
}
