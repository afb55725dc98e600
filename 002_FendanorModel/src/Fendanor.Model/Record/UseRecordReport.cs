/*
 * Holds usage totals keyed by a string house id: seconds, count and money.
 */
namespace Fendanor.Model
{
   public class UseRecordReport
    {
       public string houseId { set; get; }

       public decimal seconds { set; get; }

       public int num { set; get; }

       public decimal money { set; get; }


    }
}
