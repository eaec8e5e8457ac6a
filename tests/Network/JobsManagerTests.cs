/*
 * Drives JobsManager by hand through Tick with explicit time steps, without the engine loop. The
 * tests check when frame-delayed and second-delayed jobs fire, how jobs are removed by id or by
 * creator, and that a job added or failing during a tick affects only itself.
 */
using System;
using System.Collections.Generic;
using Questland;
using Xunit;

namespace GameTests.Network
{
    // The delayed jobs of part 004 that the requests' retries and the screens run through.
    public class JobsManagerTests
    {
        [Fact]
        public void FrameJobsRunAfterTheirFramesAndSecondJobsFollowTheirClock()
        {
            var jobs = new JobsManager();
            var ran = new List<string>();
            jobs.AddJob(Job.CreateDelayedFrames(2, () => ran.Add("frames")));
            jobs.AddJob(Job.CreateDelayedSec(1, () => ran.Add("real")));
            jobs.AddJob(Job.CreateDelayedSec(1, () => ran.Add("scaled"), null, Job.ExecuteType.TimeScaledUpdate));

            // Tick's first argument advances the clock of the default job and the second that of
            // the TimeScaledUpdate job. After two ticks of 0.6, the one-second default job has run
            // (1.2 >= 1), while the scaled job, given 0.0, stays behind as the only job left.
            jobs.Tick(0.6, 0.0);
            Assert.Empty(ran);
            jobs.Tick(0.6, 0.0);

            Assert.Equal(new[] { "frames", "real" }, ran);
            Assert.Equal(1, jobs.Count);
        }

        [Fact]
        public void RemovedJobsDoNotRun()
        {
            var jobs = new JobsManager();
            var owner = new object();
            var ran = 0;
            var id = jobs.AddJob(Job.CreateDelayedFrames(1, () => ran++));
            jobs.AddJob(Job.CreateDelayedFrames(1, () => ran++, owner));
            jobs.AddJob(Job.CreateDelayedFrames(1, () => ran += 10));

            // RemoveDelayedJob takes the id by ref and sets it to 0 when it removes the job.
            jobs.RemoveDelayedJob(ref id);
            jobs.RemoveDelayedJobByCreator(owner);
            jobs.Tick(0, 0);

            Assert.Equal(0u, id);
            // Only the third job runs, because it is tied neither to the removed id nor to the
            // owner, so ran ends at 10.
            Assert.Equal(10, ran);
        }

        [Fact]
        public void JobAddedByAJobWaitsForTheNextFrameAndAFailingJobDoesNotStopTheOthers()
        {
            var jobs = new JobsManager();
            var ran = new List<string>();
            jobs.AddJob(Job.CreateDelayedFrames(1, () => throw new InvalidOperationException("job failed")));
            jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                ran.Add("first");
                jobs.AddJob(Job.CreateDelayedFrames(1, () => ran.Add("second")));
            }));

            // The first tick runs "first" even though another job throws, and Tick does not
            // rethrow. The job that "first" adds runs only on the second tick.
            jobs.Tick(0, 0);
            Assert.Equal(new[] { "first" }, ran);
            jobs.Tick(0, 0);

            Assert.Equal(new[] { "first", "second" }, ran);
        }
    }
}
