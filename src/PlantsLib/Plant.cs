/*
 * Describes one SQLite table row whose integer Id the library assigns when the row is inserted.
 */
using SQLite;

namespace ScanOrders.PlantsLib
{
  public class Plant : IHasId
  {
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }
    public string Pltno { get; set;}
    public string Pltnme { get; set; }
    public Plant()
    {
      // Resetting here means new rows start with empty strings, not null.
      Clear();
    }
    public void Clear()
    {
      Id = 0;
      Pltno = "";
      Pltnme = "";
    }
  }
}
