/*
 * SQLite row with a local auto-increment Id, a string ServerId and a name. Clear, run by the
 * constructor, empties both strings and zeroes Id.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Pseg02: IHasId
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string ServerId { get; set; }
        public string Pseg02nme { get; set; }

        public Pseg02()
        {
            this.Clear();
        }

        public void Clear()
        {
            Id = 0;
            ServerId = "";
            Pseg02nme = "";
        }
    }
}
