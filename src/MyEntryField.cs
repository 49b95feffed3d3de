/*
 * Subclasses the Xamarin.Forms Entry without adding any members or behavior.
 */
using ScanOrders.Droid;
using Xamarin.Forms;

namespace ScanOrders
{
    public class MyEntryField : Entry
    {
        public MyEntryField()
        {
            
        }
    }
}
