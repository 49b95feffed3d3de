using System;

using static System.Math;

namespace ScanOrders.PlantsLib
{
	/// <summary>
	/// Carries totals for one order to listeners. ItemCount counts detail rows, while PlantCount
	/// sums plant quantities.
	/// </summary>
	public class OrderChangedEventArgs : EventArgs
	{
		public int OrderId; // Id of order that was changed
		public int ItemCount; // Number of entries in the order detail table
		public int PlantCount; // Total number of plants in the order
		public double OrderTotal; // Total $ for the order
	}
}
