/*
 * Customer row stored through SQLite, keyed by an auto-increment Id and also carrying a separate
 * string ServerId. It keeps the name of whoever holds a lock, and LockedByString turns that name
 * into display text.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
    public class Customer: IHasId
    {
        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }

        public string ServerId { get; set; }

        public string Name { get; set; }

        // app-level stuff
        public string LockedBy { get; set; }

        public string LockedByString
        {
            get
            {
                // Null and empty both give an empty string, so the text never reads "Locked by: "
                // with nothing after it.
                if (LockedBy != null && LockedBy.Length > 0)
                    return "Locked by: " + LockedBy;
                else
                    return "";
            }
        }

        public Customer()
        {
            this.Clear();
        }

        public void Clear()
        {
            // Clear leaves LockedBy untouched, so a reused instance keeps its lock holder.
            Id = 0;
            ServerId = "";
            Name = "";
        }
    }
}
