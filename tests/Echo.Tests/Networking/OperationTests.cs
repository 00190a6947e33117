using System.Collections.Generic;
using Echo.Networking;
using Xunit;

namespace Echo.Tests
{
    public class OperationTests
    {
        /// <summary>
        /// Three sub-operations, each completing at once through OnSuccess.
        /// </summary>
        private class ThreeSteps : OperationBase
        {
            public ThreeSteps() : base(null)
            {
            }

            public override string OperationName => "Steps";

            protected override void LoadSubOperations()
            {
                AddSubOperation("First", OnSuccess);
                AddSubOperation("Second", OnSuccess);
                AddSubOperation("Third", OnSuccess);
            }
        }

        [Fact]
        public void PercentageGrowsByOneSubOperationAtATime()
        {
            var load = new ContentLoadOperation();
            var percentages = new List<float>();
            load.AddOperation(new ThreeSteps());
            // Subscribed before Start, so every progress step from the start onwards is recorded.
            load.PercentageChanged += percentages.Add;

            load.Start();

            Assert.True(load.IsDone);
            // Each of the three steps adds a third, giving 0.333, 0.667 and 1. A starting 0 is not
            // reported.
            Assert.Equal(new[] { 1f / 3, 2f / 3, 1f }, percentages);
        }
    }
}
