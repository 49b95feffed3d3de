using Xunit;

namespace ScanOrders.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsOrderList()
        {
            using var phone = new Handheld();
            Assert.IsType<OrderListPage>(phone.Top);
        }
    }
}
