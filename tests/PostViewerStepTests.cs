/*
 * GetNext and GetPrevious return the neighbouring value in a fixed step list and set the static
 * ReachMax and ReachMin flags. Each flag assertion therefore reads the result of the latest call.
 */
using Rain;
using Xunit;

namespace RainClassroom.Tests
{
    // The post and reply viewers zoom and turn through DoubleScale and DoubleAngle.
    public class PostViewerStepTests
    {
        [Fact]
        public void ZoomStepsThroughTheListAndFlagsBothEnds()
        {
            Assert.Equal(1.5, DoubleScale.GetNext(1.0));
            Assert.False(DoubleScale.ReachMax);
            // By these assertions, 3.0 is the top of the zoom list and 0.5 the bottom.
            Assert.Equal(3.0, DoubleScale.GetNext(2.0));
            Assert.True(DoubleScale.ReachMax);
            Assert.Equal(0.5, DoubleScale.GetPrevious(1.0));
            Assert.True(DoubleScale.ReachMin);
            Assert.False(DoubleScale.ReachMax);
        }

        [Fact]
        public void ZoomKeepsAValueOffTheList()
        {
            Assert.Equal(1.2, DoubleScale.GetNext(1.2));
            Assert.Equal(1.2, DoubleScale.GetPrevious(1.2));
            DoubleScale.Compare(1.2);
            Assert.False(DoubleScale.ReachMax || DoubleScale.ReachMin);
        }

        [Fact]
        public void RotationTurnsAQuarterAndWraps()
        {
            Assert.Equal(90.0, DoubleAngle.GetNext(0.0));
            // A step from 270 gives 0, not 360.
            Assert.Equal(0.0, DoubleAngle.GetNext(270.0));
        }
    }
}
