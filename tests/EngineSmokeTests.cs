using UnityEngine;
using Xunit;

public class EngineSmokeTests
{
    [Fact]
    public void DestroyedObjectComparesEqualToNull()
    {
        var go = new GameObject("x");
        Object.Destroy(go);
        Engine.Tick(0.1f);
        Assert.True(go == null);
    }
}
