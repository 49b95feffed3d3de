/*
 * SQLite row for a rep, with a local auto-increment Id, an Slsno code and an Slsnme name. The
 * constructor runs Clear so both strings start empty.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Rep: IHasId
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string Slsno { get; set; }
        public string Slsnme { get; set; }

        public Rep()
        {
            this.Clear();
        }

        public void Clear()
        {
            Id = 0;
            Slsno = "";
            Slsnme = "";
        }
    }
}
