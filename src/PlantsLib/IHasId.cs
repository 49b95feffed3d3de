namespace ScanOrders.PlantsLib
{
    /// <summary>
    /// A row of a local table, keyed by its autoincrement Id (0 until first saved).
    /// </summary>
    public interface IHasId
    {
        int Id { get; set; }
    }
}
