/*
 * Contract for the product store: count, look up by id or text, full and filtered lists, price an
 * order line in place through ref, and a download that returns a TimeSpan.
 */
using System;
using System.Collections.Generic;

namespace ScanOrders.PlantsLib
{
    public interface IProductRepository
    {
        string LastError { get; }
        void Clear();
        int Count();
        Product GetProduct(int pid);
        Product FindProduct(string product);
        List<Product> GetAllProducts();
        List<Product> GetFilteredProducts(string prod);
        void CalcPrice(ref Ordtl1 lineitem);
        TimeSpan DownloadProducts();
    }
}
