/*
 * SQLite row for a source, keyed locally by Id and also carrying a ServerSourceId. SourceDescr
 * joins that id and the name into one display string.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Source: IHasId
    {
        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }

        public string ServerSourceId { get; set; }
        public string Sname { get; set; }

        public string SourceDescr
        {
            get
            {
                // With Clear's defaults this yields " - ". A server id "7" and a name "North" give
                // "7 - North".
                return ServerSourceId + " - " + Sname;
            }
        }

        public Source()
        {
            this.Clear();
        }

        public void Clear()
        {
            Id = 0;
            ServerSourceId = "";
            Sname = "";
        }
    }
}
