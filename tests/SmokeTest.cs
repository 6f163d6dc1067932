using UnityEngine;
using Xunit;

public class SmokeTest : EngineTest
{
    [Fact]
    public void Builds()
    {
        Engine.Build(() => MainCamera());
        Engine.Step();
        Assert.NotNull(Camera.main);
    }
}
