/*
 * Checks how a utils.Batch orders its jobs. Second depends on First and on Absent, a job type
 * never added. Second waits only until First calls OnComplete. It still finishes the batch once
 * even though it reports completion twice.
 */
using System.Collections.Generic;
using utils;
using Xunit;

public class BatchTests
{
    /// <summary>
    /// Static, so the test clears it before use.
    /// </summary>
    static readonly List<string> s_log = new List<string>();

    class First : BatchJob
    {
        public override void Perform() { s_log.Add("First"); }
        public void Finish() { OnComplete(); }
    }

    class Second : BatchJob
    {
        public Second() { AddDependency(typeof(First)); AddDependency(typeof(Absent)); }
        public override void Perform() { s_log.Add("Second"); OnComplete(); OnComplete(); }
    }

    class Absent : BatchJob { }

    [Fact]
    public void JobsWaitForTheirDependenciesAndTheBatchCompletesOnce()
    {
        s_log.Clear();
        int completed = 0;
        Batch batch = new Batch("test");
        batch.onComplete = ms => completed++;
        First first = new First();
        batch.AddJob(new Second());
        batch.AddJob(first);
        batch.Start();
        Assert.Equal(new[] { "First" }, s_log);
        Assert.Equal(0, completed);

        first.Finish();
        Assert.Equal(new[] { "First", "Second" }, s_log);
        Assert.Equal(1, completed);
    }
}
