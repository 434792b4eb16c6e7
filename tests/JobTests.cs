using NPCs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    readonly Host host = new();

    [Fact]
    public void HostileAreaStartsTheChase()
    {
        host.Run("wait 0.1");
        host.Run("goto 20 16");
        host.Run("wait 0.2");
        Assert.Equal(Npc.NpcState.Chase, Host.Find("BasicGuard").GetComponent<BasicGuardController>().CurrentNpcState);
    }
}
