/*
 * Exercises the PWProcess registration lifecycle from a single test process, in the order the test
 * method runs it: register, let the heartbeat age, refresh it, have another thread request a stop,
 * notice the request, then unregister. The background StopApplication call only finishes
 * successfully once this process has answered by unregistering.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Util
{
    public class PWProcessTests
    {
        // As PWApplication uses them: Register (RegisterOrShow), SetHeartBeat, a StopApplication from
        // elsewhere that the program sees through StopRequested and answers with Unregister.
        [Fact]
        public void RegisterHeartbeatStopRequestUnregister()
        {
            // A GUID in the name keeps parallel or leftover runs from sharing a registration.
            string id = PWProcess.CreateApplicationId("Test_" + Guid.NewGuid().ToString("N") + ".exe", "/tmp/db");
            try
            {
                Assert.True(PWProcess.Register(id, "/db=x", "/tmp", "/tmp/db"));
                Process reg = PWProcess.GetRegistration(id);
                Assert.NotNull(reg);
                Assert.Equal(Process.GetCurrentProcess().Id, reg.Id);

                // After 2.5 seconds without a heartbeat, the age must read at least 2.
                Thread.Sleep(2500);
                Assert.True(PWProcess.GetHeartBeatAge(id) >= 2);
                Assert.True(PWProcess.SetHeartBeat(id));
                Assert.True(PWProcess.GetHeartBeatAge(id) <= 1);
                Assert.False(PWProcess.StopRequested(id));

                Task<bool> stopper = Task.Run(() => PWProcess.StopApplication(id));
                DateTime until = DateTime.Now.AddSeconds(10);
                // Heartbeats continue while waiting, bounded at 10 seconds, so the registration
                // stays live until the stop request shows up.
                while (!PWProcess.StopRequested(id) && DateTime.Now < until)
                {
                    PWProcess.SetHeartBeat(id);
                    Thread.Sleep(100);
                }
                Assert.True(PWProcess.StopRequested(id));
                Assert.True(PWProcess.Unregister(id));
                // The stopper task is only expected to finish once Unregister has run.
                Assert.True(stopper.Wait(5000));
                Assert.True(stopper.Result);
                Assert.Null(PWProcess.GetRegistration(id));
            }
            finally
            {
                // Runs even when an assertion fails, so no registration outlives the test.
                PWProcess.Unregister(id);
            }
        }
    }
}
