using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Utils;
using Xunit;

namespace PingPlotter.Tests
{
    public class PromiseTests
    {
        [Fact]
        public async Task ResolvedValuePassesThroughTheThenChain()
        {
            var gate = new ManualResetEventSlim();
            var seenByLast = new TaskCompletionSource<object>();
            var promise = new Promise((resolve, reject) => { gate.Wait(); resolve(1); });
            promise.then(v => (int)v + 1).then(v => { seenByLast.SetResult(v); return null; });
            gate.Set();

            Assert.Equal(1, await promise.GetTask());
            Assert.Equal(2, await seenByLast.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task RejectionReachesCatchAndFaultsTheTask()
        {
            var gate = new ManualResetEventSlim();
            var caught = new TaskCompletionSource<Exception>();
            var promise = new Promise((resolve, reject) => { gate.Wait(); reject(new InvalidOperationException("refused")); });
            promise.@catch(e => caught.SetResult(e));
            gate.Set();

            await Assert.ThrowsAsync<InvalidOperationException>(() => promise.GetTask());
            Assert.Equal("refused", (await caught.Task.WaitAsync(TimeSpan.FromSeconds(5))).Message);
        }

        [Fact]
        public async Task RejectionWithoutCatchStillFaultsTheTask()
        {
            var promise = new Promise((resolve, reject) => reject(new TimeoutException()));

            var finished = await Task.WhenAny(promise.GetTask(), Task.Delay(5000));

            Assert.Same(promise.GetTask(), finished);
            await Assert.ThrowsAsync<TimeoutException>(() => promise.GetTask());
            // a resolver that throws rejects its promise
            var throwing = new Promise((resolve, reject) => throw new TimeoutException());
            Assert.Same(throwing.GetTask(), await Task.WhenAny(throwing.GetTask(), Task.Delay(5000)));
            await Assert.ThrowsAsync<TimeoutException>(() => throwing.GetTask());
        }
    }
}
