/*
 * A single check that IgnorePoint_LimitVerticalDistance returns true for a point on the line
 * between its neighbours.
 */
using Xunit;

namespace RainClassroom.Tests
{
    public class CompressUtilsTests
    {
        [Fact]
        public void APointOnTheLineBetweenItsNeighboursIsDropped()
        {
            Assert.True(CompressUtils.IgnorePoint_LimitVerticalDistance(0.5, 0, 0, 1, 5, 5, 1, 10, 10, 1));
        }
    }
}
