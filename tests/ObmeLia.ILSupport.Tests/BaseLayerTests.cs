using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

public class BaseLayerTests
{
    // The queue behind StringBuilderCache hands values back first in, first out, also after it
    // ran empty and after a node in the middle was removed.
    [Fact]
    public void LinkedQueueIsFifoAcrossEmptyingAndRemoval()
    {
        var q = new ConcurrentLinkedQueue();
        q.Enqueue(1);
        Assert.Equal(1, q.TryDequeue());
        Assert.Null(q.TryDequeue());
        q.Enqueue(2); q.Enqueue(3); q.Enqueue(4);
        ConcurrentLinkedQueue.Node? three = null;
        foreach (var node in q)
            if (Equals(node.value, 3)) { three = node; break; }
        q.Remove(three!);
        Assert.Equal(2, q.TryDequeue());
        Assert.Equal(4, q.TryDequeue());
        Assert.Null(q.TryDequeue());
    }

    // Below two items the value lives in elem: a builder built empty or cleared reads the one item
    // added next, not its old array.
    [Fact]
    public void BuildersReadTheItemAddedAfterClear()
    {
        var list = new ListBuilder<int>();
        list.Add(1); list.Add(2); list.Clear(); list.Add(3);
        Assert.Equal(3, list[0]);
        var bytes = new ByteArrayBuilder(Array.Empty<byte>());
        bytes.Add(7);
        Assert.Equal(7, bytes[0]);
    }

    // Two sets merged into each other at once both finish, holding the same items.
    [Fact]
    public async Task ConcurrentSetsMergeIntoEachOther()
    {
        RsIlConcurrentSet<int> a = new(), b = new();
        a.Add(1); b.Add(2);
        var start = new Barrier(2);
        void Merge(RsIlConcurrentSet<int> into, RsIlConcurrentSet<int> from)
        {
            start.SignalAndWait();
            for (int i = 0; i != 100000; i++) into.UnionWith(from);
        }
        await Task.WhenAll(Task.Run(() => Merge(a, b)), Task.Run(() => Merge(b, a))).WaitAsync(TimeSpan.FromSeconds(30));
        Assert.True(a.SetEquals(b));
    }
}
