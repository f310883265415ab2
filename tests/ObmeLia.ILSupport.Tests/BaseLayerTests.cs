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
}
