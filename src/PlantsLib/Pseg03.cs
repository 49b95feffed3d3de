/*
 * SQLite row holding a local auto-increment Id, a string ServerId and a name. Construction calls
 * Clear, so neither string starts out null.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Pseg03: IHasId
    {
        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }

        public string ServerId { get; set; }
        public string Pseg03nme { get; set; }

        public Pseg03()
        {
            this.Clear();
        }

        public void Clear()
        {
            Id = 0;
            ServerId = "";
            Pseg03nme = "";
        }
    }
}
