/*
 * SQLite row pairing a local auto-increment Id with a string ServerId and a name. The constructor
 * runs Clear, so both strings start empty instead of null.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Pseg01: IHasId
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string ServerId { get; set; }
        public string Pseg01nme { get; set; }

        public Pseg01()
        {
            this.Clear();
        }

        public void Clear()
        {
            Id = 0;
            ServerId = "";
            Pseg01nme = "";
        }
    }
}
