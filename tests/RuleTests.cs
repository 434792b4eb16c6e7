/*
 * Covers the branches behind the job flows: disguises and salutes that change guard reactions,
 * repeated copies and unlocks, a menu opened while another is open, choices made while paused,
 * calls with null or unmatched targets, and scene loads with no GameManager or with a second one.
 * Each test runs the shortest command sequence that reaches its branch and checks the outcome that
 * branch decides.
 */
using System.Linq;
using Coffee.UIEffects;
using NPCs;
using Player;
using Unity.Behavior;
using Unity.Behavior.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The rules and branches the jobs rest on.</summary>
public class RuleTests : Game
{
    [Fact]
    public void RacoonSkinIsNotChased()
    {
        // In racoon skin the guard stays Idle for 3 s even with the player inside the hostile
        // area.
        Play("wait 0.1", "call Player ChangeSkin Racoon", "wait 0.1", "goto 20 16", "wait 3");
        Assert.Equal(Npc.NpcState.Idle, State("BasicGuard"));
    }

    [Fact]
    public void CorrectSaluteGrantsPassage()
    {
        // Playing GuardSalute at (20, 6) in the default skin lets the player step to (20, 16)
        // without a chase.
        Play("wait 0.1", "goto 20 6", "wait 1.2", "call Player PlayAnimation GuardSalute", "wait 0.2", "goto 20 16", "wait 1.5");
        Assert.NotEqual(Npc.NpcState.Chase, State("BasicGuard"));
    }

    [Fact]
    public void SaluteInAnotherSkinEarnsAGoAwayLine()
    {
        // The same salute in the Commoner skin earns one of three brush-off lines, and the chase
        // still starts.
        Play("wait 0.1", "call Player ChangeSkin Commoner", "goto 20 6", "wait 1.2", "call Player PlayAnimation GuardSalute", "wait 0.2");
        Assert.Contains(Said("BasicGuard"), new[] { "Please, leave me be!", "WHO are you?", "Have you seen what the king is wearing today?" });
        Play("goto 20 16", "wait 1.5");
        Assert.Equal(Npc.NpcState.Chase, State("BasicGuard"));
    }

    [Fact]
    public void ChaseDuringItsSaluteStillLetsThePatrolLoopAgain()
    {
        // The step to (20, 14) starts a chase while the patrol may still be saluting; 36 s later
        // its token must still reach at least 2, so the interrupted salute does not stall the
        // loop.
        Play("wait 0.1", "goto 20 6", "wait 1.9", "goto 20 14", "wait 0.2", "goto 20 70", "wait 36");
        Assert.InRange(Get<PatrollingGuardController>("PatrollingGuard").CurrentPatrolToken, 2, int.MaxValue);
    }

    [Fact]
    public void CopiedClipCannotBeCopiedAgain()
    {
        // The second Copy finds Salute already unlocked, so only one toast appears and
        // CanUnlockClip now refuses it.
        Play("wait 0.1", "goto 20 6", "aim BasicGuard", "Scan", "wait 0.3", "Copy", "Copy", "wait 0.1");
        Assert.Single(Toasts(), t => t.StartsWith("Animation Copied"));
        Assert.False(Config.CanUnlockClip("Salute", out _));
    }

    [Fact]
    public void UnlockSkinRaisesOncePerSnapshotChanged()
    {
        int raised = 0;
        Config.OnSkinUnlocked += () => raised++;
        // The first UnlockSkin flips snapshot 3 and the first added copy, raising twice; the copy
        // that is already unlocked and the repeated call raise nothing, giving 2.
        Config.Snapshots.Add(new() { Skin = SkinType.Racoon });
        Config.Snapshots.Add(new() { Skin = SkinType.Racoon, isSkinUnlocked = true });
        Config.UnlockSkin(SkinType.Racoon);
        Config.UnlockSkin(SkinType.Racoon);
        Assert.Equal(2, raised);
    }

    [Fact]
    public void OneMenuAtATimeAndLockedSlotsIgnoreThePointer()
    {
        // With the skin menu open, RadialAnimation is ignored and that menu stays hidden.
        Play("wait 1", "RadialSkin", "RadialAnimation", "wait 0.3");
        Assert.Equal((1f, 0f), (Get<CanvasGroup>("SkinMenu").alpha, Get<CanvasGroup>("AnimationMenu").alpha));

        // Hovering and clicking the locked racoon slot neither scales it, turns on its effect nor
        // changes the skin, and the host reports the slot as unreachable.
        Play("hover SkinSlot3", "wait 0.3", "click SkinSlot3", "RadialSkin", "wait 1");
        Assert.Equal(Vector3.one, Host.Find("SkinSlot3").transform.localScale);
        Assert.False(Get<UIEffect>("SkinSlot3").enabled);
        Assert.Equal(SkinType.Player, Get<MimicSkinsController>("Player").ActiveSkin);
        Assert.Equal("SkinSlot3 can't be reached", host.Run("click SkinSlot3"));
    }

    [Fact]
    public void ChoicesMadeWhilePausedWaitForTimeScaleOne()
    {
        // ChangeSkin and PlayAnimation sent while the menu holds timeScale at 0 wait; both take
        // effect within 0.1 s of the menu closing.
        Play("wait 1", "RadialSkin", "wait 0.3", "call Player ChangeSkin Cook", "call Player PlayAnimation Dance", "wait 1");
        var player = Host.Find("Player");
        Assert.Equal(SkinType.Player, player.GetComponent<MimicSkinsController>().ActiveSkin);
        Assert.False(player.GetComponent<MimicAnimationController>().IsPlayingDance);
        Play("RadialSkin", "wait 0.1");
        Assert.Equal(SkinType.Cook, player.GetComponent<MimicSkinsController>().ActiveSkin);
        Assert.True(player.GetComponent<MimicAnimationController>().IsPlayingDance);
    }

    [Fact]
    public void DancerWhoSawADanceCallsNoGuards()
    {
        // Dancing in front of the dancer earns praise, so walking away afterwards is no refusal
        // and the guard stays Idle.
        Play("wait 0.1", "goto -20 6", "wait 0.1", "call Player PlayAnimation Dance", "wait 0.2");
        Assert.Contains(Said("Dancer"), new[] { "Beautiful! Thank you!", "Wonderful moves!", "You dance divinely!" });
        Play("goto -20 0", "wait 0.5");
        Assert.Equal(Npc.NpcState.Idle, State("WaitingGuardLeft"));
    }

    [Fact]
    public void WaitingGuardCalledWithoutTargetDoesNotChase()
    {
        Play("wait 0.1");
        Get<WaitingGuardController>("WaitingGuardLeft").CallToAction(null);
        Play("wait 0.5");
        Assert.Equal(Npc.NpcState.Idle, State("WaitingGuardLeft"));
    }

    [Fact]
    public void SetRandomTargetFailsAndKeepsTargetWithoutTaggedObjects()
    {
        var keep = Host.Find("Wall");
        // No object carries the tag Nothing, so Tick fails and Target still points at the wall.
        var action = new SetRandomTargetAction { Target = new(keep), TagValue = new("Nothing") };
        Assert.Equal(Status.Failure, action.Tick());
        Assert.Same(keep, action.Target.Value);
    }

    [Fact]
    public void ExitAreaWithoutGameManagerKeepsTheScene()
    {
        Play("wait 0.1");
        // The manager is destroyed and its static Instance cleared by reflection; console output
        // is captured so that an exception raised when the player enters the exit would show in
        // the log, and the scene and player must stay as they were.
        Object.DestroyImmediate(GameManager.Instance.gameObject);
        typeof(GameManager).GetProperty("Instance").SetValue(null, null);
        var player = Host.Find("Player");
        var (log, console) = (new System.IO.StringWriter(), System.Console.Out);
        System.Console.SetOut(log);
        Play("goto 0 -10", "wait 0.2");
        System.Console.SetOut(console);
        Assert.DoesNotContain("Exception", log.ToString());
        Assert.True(Get<ExitArea>("ExitArea").PlayerInside);
        Assert.Same(player, Host.Find("Player"));
    }

    [Fact]
    public void SecondGameManagerDestroysItselfAndLeavesTheSkins()
    {
        Play("wait 0.1", "call Player UnlockSkin Racoon");
        var manager = GameManager.Instance;
        // Loading build index 1 must leave one root GameManager, the same instance as before, with
        // the racoon unlock kept.
        Play("call GameManager ToScene 1", "wait 0.1");
        Assert.Same(manager, GameManager.Instance);
        Assert.Single(SceneManager.GetActiveScene().GetRootGameObjects(), g => g.name == "GameManager");
        Assert.True(Config.Snapshots[3].IsSkinUnlocked);
    }
}
