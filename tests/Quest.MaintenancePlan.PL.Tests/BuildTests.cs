using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    public class BuildTests
    {
        [Fact]
        public void LibraryLoads()
        {
            Assert.Equal("Quest.MaintenancePlan.PL", typeof(Core.ObjectCloner).Assembly.GetName().Name);
        }
    }
}
