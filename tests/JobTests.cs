/*
 * Plays whole game flows the way a player would: each test queues movement, input actions, waits
 * and direct calls through Play, then checks scene state, UI texts, NPC states and config flags.
 * The waits between commands decide how far the game's own timers have run before each check, so
 * many asserted values are tied to those durations. Shared progress lives in the snapshot config
 * reached through Config, which tests both change and read back. Scene changes go through
 * GameManager calls and exit areas, and tests check which objects survive a load.
 */
using System.Linq;
using Animations;
using Areas;
using Configs;
using Coffee.UIEffects;
using Managers;
using NPCs;
using Player;
using Polyperfect.PrehistoricAnimals;
using StarterAssets;
using TMPro;
using Unity.Behavior;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each job of the game.</summary>
public class JobTests : Game
{
    [Fact]
    public void BootKeepsTheGameManagerAcrossScenes()
    {
        Play("wait 0.1");
        var manager = GameManager.Instance;
        Assert.Equal("Castle", SceneManager.GetActiveScene().name);
        // Snapshots follow the skin slot order, so index 3 is the racoon, locked at start while
        // the first three skins are open.
        Assert.Equal(new[] { true, true, true, false }, Config.Snapshots.Select(s => s.IsSkinUnlocked));
        Assert.Contains("Uhm...a racoon?", Toasts());

        // The skin menu is left open across the scene change; it had set timeScale to 0, so the
        // check after loading Dungeon shows time is back to 1 and no toast carries over.
        Play("RadialSkin", "wait 0.3", "call GameManager NextScene", "wait 0.1");
        Assert.Equal("Dungeon", SceneManager.GetActiveScene().name);
        // Assert.Same proves the manager object itself survived the load instead of being
        // replaced.
        Assert.Same(manager, GameManager.Instance);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Toasts());

        // A guard's collider entering the exit must not change the scene; only the player's
        // arrival at (0, -10) leads back to Castle, as goto takes x and z.
        Host.Find("ExitArea").SendMessage("OnTriggerEnter", Get<Collider>("BasicGuard"));
        Play("wait 0.1");
        Assert.Equal("Dungeon", SceneManager.GetActiveScene().name);
        Play("goto 0 -10", "wait 0.1");
        Assert.Equal("Castle", SceneManager.GetActiveScene().name);
        Play("call GameManager ToScene 1", "wait 0.1");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void ToasterPopsInWaitsAndGoes()
    {
        // A toast is gone within 3.8 s of showing, as checked below, so the 4-second wait clears
        // any startup toast and Find meets only this one.
        Play("wait 4", "call Canvas ShowToaster Careful true", "wait 0.1");
        var toast = Host.Find("Toaster(Clone)");
        Assert.Equal("Careful", toast.GetComponentInChildren<TextMeshProUGUI>().text);
        var color = toast.GetComponent<Image>().color;
        // Passing true gives a tint whose green channel matches Color.orangeRed, at alpha 0.5.
        Assert.Equal((Color.orangeRed.g, 0.5f), (color.g, color.a));
        // At 0.1 s the toast is still growing, so its scale sits between 0.8 and 0.99; by 3.3 s it
        // has settled at one, and by 3.8 s the object is destroyed.
        Assert.InRange(toast.transform.localScale.x, 0.8f, 0.99f);
        Play("wait 3.2");
        Assert.Equal(Vector3.one, toast.transform.localScale);
        Play("wait 0.5");
        // Unity's overloaded == reports a destroyed object as null, which a plain null check would
        // miss.
        Assert.True(toast == null);
    }

    [Fact]
    public void HostileAreaWarnsThePlayerOnly()
    {
        var area = Get<HostileArea>("HostileArea");
        // A crate carrying a CharacterController at the area's centre shows that only the player
        // counts as inside and gets the warning.
        var crate = new GameObject("Crate");
        crate.AddComponent<CharacterController>();
        crate.transform.position = area.transform.position;
        Play("wait 0.2");
        Assert.False(area.PlayerInside);
        Assert.DoesNotContain(Toasts(), t => t.StartsWith("Warning"));

        Play("goto 20 16", "wait 0.1");
        Assert.True(area.PlayerInside);
        Assert.Contains("Warning: You have entered a hostile area! Careful with your actions.", Toasts());
        Play("goto 0 0", "wait 0.1");
        Assert.False(area.PlayerInside);
    }

    [Fact]
    public void InputReachesTheInputManager()
    {
        Play("wait 0.1");
        var input = InputManager.Instance;
        // Counting through the event shows that one Copy press raises OnCopyAnimationPressed
        // exactly once.
        int copies = 0;
        input.OnCopyAnimationPressed += () => copies++;
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Play("Move 1 0", "Look 0 0.5", "Jump", "Sprint", "Copy", "Scan", "RadialAnimation", "wait 0.3");
        Assert.Equal((1f, 0.5f, true, true, true, true, 1), (input.move.x, input.look.y, input.jump, input.sprint, input.scan, input.radialAnimation, copies));
        // Scan also fades in the scan view, and the radial animation menu frees the cursor.
        Assert.Equal(1f, Get<CanvasGroup>("ScanView").alpha);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // With the animation menu open the skin press is ignored, so the second RadialAnimation
        // press closes that menu and relocks the cursor.
        Play("RadialSkin", "RadialAnimation");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void KeybindHintsFollowTheControlScheme()
    {
        Play("wait 0.1");
        var hints = Get<TextMeshProUGUI>("HintText");
        // Each hint line holds a sprite named after the control scheme and action, and lines are
        // joined by newlines.
        Assert.Equal("Press <size=150%><sprite name=\"keyboard_SkinRadial\"/></size> to change skin\n" +
                     "Press <size=150%><sprite name=\"keyboard_AnimationRadial\"/></size> to mimic an animation\n" +
                     "Press <size=150%><sprite name=\"keyboard_Scan\"/></size> to scan", hints.text);
        // Adding Copy twice leaves a single Copy line, and it uses the gamepad sprite because the
        // scheme changed first.
        Play("scheme Gamepad", "call Canvas AddKeybindHint Copy", "call Canvas AddKeybindHint Copy");
        Assert.EndsWith("to scan\nPress <size=150%><sprite name=\"gamepad_Copy\"/></size> to copy the animation", hints.text);

        // AddKeybindHints replaces the list rather than appending to it: only the Scan line
        // remains.
        KeybindHintManager.Instance.AddKeybindHints(new[] { KeybindAction.Scan });
        Assert.Equal("Press <size=150%><sprite name=\"gamepad_Scan\"/></size> to scan", hints.text);
        Play("call Canvas HideKeybindHint");
        Assert.Equal("", hints.text);
        Assert.False(Host.Find("Canvas").transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void ScanOutlinesAndCopiesTheSalute()
    {
        // From (20, 6), aimed at the basic guard, a scan outlines the guard and switches the hint
        // to the Copy prompt.
        Play("wait 0.1", "goto 20 6", "aim BasicGuard", "Scan", "wait 0.3");
        Assert.Equal(1f, Get<CanvasGroup>("ScanView").alpha);
        Assert.StartsWith("Press <size=150%><sprite name=\"keyboard_Copy\"/></size>", Get<TextMeshProUGUI>("HintText").text);
        Assert.True(Get<Outline>("BasicGuard").enabled);

        Play("Copy", "wait 0.1");
        // Snapshot 1 holds the Salute clip, so copying it enables AnimationSlot1.
        Assert.True(Config.Snapshots[1].IsAnimationUnlocked);
        Assert.Contains("Animation Copied: Salute", Toasts());
        Assert.True(Get<Button>("AnimationSlot1").interactable);
        // Unlocking only the animation of snapshot 3 leaves its skin slot locked, because skin and
        // animation unlocks are separate flags.
        Config.UnlockAnimation(Config.Snapshots[3]);
        Assert.False(Get<Button>("SkinSlot3").interactable);

        // A second Scan press ends scanning, removing the outline and restoring the default hints.
        Play("Scan", "wait 0.3");
        Assert.Equal(0f, Get<CanvasGroup>("ScanView").alpha);
        Assert.False(Get<Outline>("BasicGuard").enabled);
        Assert.StartsWith("Press <size=150%><sprite name=\"keyboard_SkinRadial\"/>", Get<TextMeshProUGUI>("HintText").text);
    }

    [Fact]
    public void RadialMenuPausesAndChangesTheSkin()
    {
        Play("wait 1", "RadialSkin", "wait 0.3");
        Assert.Equal((1f, 0f, CursorLockMode.None, true), (Get<CanvasGroup>("SkinMenu").alpha, Time.timeScale, Cursor.lockState,
            Get<ThirdPersonController>("Player").LockCameraPosition));
        // Slot i names snapshot i's skin in child 1, and child 0 previews it through a RawImage
        // fed by a RenderTexture.
        Assert.Equal(new[] { "Player", "Commoner", "Cook", "Racoon" },
            Enumerable.Range(0, 4).Select(i => Host.Find("SkinSlot" + i).transform.GetChild(1).GetComponent<TextMeshProUGUI>().text));
        var slot3 = Host.Find("SkinSlot3").transform;
        Assert.True(slot3.GetChild(2).gameObject.activeSelf);
        Assert.IsType<RenderTexture>(slot3.GetChild(0).GetComponent<RawImage>().texture);
        Assert.NotNull(slot3.GetChild(0).GetComponentInChildren<Renderer>(true));

        var slot0 = Host.Find("SkinSlot0");
        // The selected slot 0 is scaled to 1.05 with its UIEffect on; rounding to two places
        // absorbs float noise in the scale.
        Assert.Equal((1.05f, true), ((float)System.Math.Round(slot0.transform.localScale.x, 2), slot0.GetComponent<UIEffect>().enabled));
        // Navigating up from slot 0 selects slot 3 even though the racoon skin is still locked.
        Play("nav up");
        Assert.Same(slot3.gameObject, EventSystem.current.currentSelectedGameObject);

        // Clicking a slot picks the skin, but it only applies after RadialSkin closes the menu and
        // restores time; 1.2 s covers the change.
        Play("click SkinSlot2", "RadialSkin", "wait 1.2");
        Assert.Equal(SkinType.Cook, Get<MimicSkinsController>("Player").ActiveSkin);
        Assert.True(Host.Find("CookModel").activeInHierarchy);
    }

    [Fact]
    public void ChangeSkinSwapsModelRigAndAvatar()
    {
        // The MimicEffect clone appears and the humanoid rig is gone within 0.1 s; by 0.7 s the
        // racoon model, avatar and rig are in place with the rig still scaling up below 1, and by
        // 2.2 s the effect is removed.
        Play("wait 2", "call Player ChangeSkin Racoon", "wait 0.1");
        Assert.NotNull(GameObject.Find("MimicEffect(Clone)"));
        Assert.Null(GameObject.Find("HumanoidRig"));
        Play("wait 0.6");
        Assert.True(Host.Find("RacoonModel").activeInHierarchy);
        Assert.Equal("RacoonAvatar", Get<Animator>("Player").avatar.name);
        Assert.InRange(Host.Find("RacoonRig").transform.localScale.x, 0.01f, 0.99f);
        Play("wait 1.5");
        Assert.Null(GameObject.Find("MimicEffect(Clone)"));

        Play("call Player UnlockSkin Racoon");
        Assert.True(Config.Snapshots[3].IsSkinUnlocked);
        Assert.True(Get<Button>("SkinSlot3").interactable);

        // Switching to Cook and back to Racoon only 0.2 s apart must not bring back the humanoid
        // rig.
        Play("call Player ChangeSkin Cook", "wait 0.2", "call Player ChangeSkin Racoon", "wait 1");
        Assert.Null(GameObject.Find("HumanoidRig"));
    }

    [Fact]
    public void MimicAnimationTakesTheControlsWhileItPlays()
    {
        // While Dance plays, both the third-person and character controllers are off, so movement
        // cannot fight the clip; about a second later control returns and the animator is back on
        // the locomotion blend.
        Play("wait 0.1", "call Player PlayAnimation Dance", "wait 0.1");
        var mimic = Get<MimicAnimationController>("Player");
        Assert.True(mimic.IsPlayingDance);
        Assert.False(mimic.IsPlayingSalute);
        Assert.False(Get<ThirdPersonController>("Player").enabled);
        Assert.False(Get<CharacterController>("Player").enabled);
        Assert.True(Get<Animator>("Player").GetCurrentAnimatorStateInfo(0).IsName("Dance"));
        Play("wait 1");
        Assert.False(mimic.IsPlayingDance);
        Assert.True(Get<ThirdPersonController>("Player").enabled);
        Assert.True(Get<Animator>("Player").GetCurrentAnimatorStateInfo(0).IsName("Idle Walk Run Blend"));
    }

    [Fact]
    public void BasicGuardSalutesChasesAndReturns()
    {
        // At 2 s the guard salutes; the player arriving at (20, 6) at 3.6 s does not interrupt it,
        // and by 4.7 s it is Waiting.
        Play("wait 2");
        Assert.Equal(Npc.NpcState.Salute, State("BasicGuard"));
        Play("wait 1.5", "goto 20 6", "wait 0.1");
        Assert.Equal(Npc.NpcState.Salute, State("BasicGuard"));
        Play("wait 1.1");
        Assert.Equal(Npc.NpcState.Waiting, State("BasicGuard"));

        // Entering (20, 16) starts a chase; at (20, 60) the guard gives up within 5 s, returns,
        // and within 10 s more stands idle within 0.5 units of its post at (20, 10).
        Play("goto 20 16", "wait 0.1");
        Assert.Equal(Npc.NpcState.Chase, State("BasicGuard"));
        Play("goto 20 60", "wait 5");
        Assert.Equal(Npc.NpcState.Return, State("BasicGuard"));
        Play("wait 10");
        Assert.Equal(Npc.NpcState.Idle, State("BasicGuard"));
        Assert.InRange(Vector3.Distance(new Vector3(20, 0, 10), Host.Find("BasicGuard").transform.position), 0, 0.5f);
    }

    [Fact]
    public void PatrollingGuardLoopsAndJoinsTheChase()
    {
        var patrol = Get<PatrollingGuardController>("PatrollingGuard");
        Play("wait 2");
        // At 2 s the patrol is on token 1 at (24, 10), saluting; after losing the player it
        // returns and reaches token 2 within 20 s.
        Assert.Equal((Npc.NpcState.Salute, 1), (patrol.CurrentNpcState, patrol.CurrentPatrolToken));
        Assert.Equal(new Vector3(24, 0, 10), patrol.transform.position);
        Play("wait 1.5", "goto 20 16", "wait 0.1");
        Assert.Equal(Npc.NpcState.Chase, patrol.CurrentNpcState);
        Play("goto 20 60", "wait 6");
        Assert.Equal(Npc.NpcState.Return, patrol.CurrentNpcState);
        Play("wait 20");
        Assert.Equal(2, patrol.CurrentPatrolToken);
    }

    [Fact]
    public void DancerCallsTheWaitingGuardsOnARefusal()
    {
        // At (-20, 6) the dancer invites with one of three lines; leaving to (-20, 0) without
        // dancing is a refusal that sends WaitingGuardLeft to chase, then attack and kill the
        // player within 3 s.
        Play("wait 0.1", "goto -20 6", "wait 0.1");
        Assert.Contains(Said("Dancer"), new[] { "Dance with me!", "Come, let's dance!", "Care for a dance?" });
        Play("goto -20 0", "wait 0.1");
        Assert.Equal("Guards! This person refuses to dance!", Said("Dancer"));
        Assert.Equal(Npc.NpcState.Chase, State("WaitingGuardLeft"));
        Play("wait 3");
        Assert.Equal(Npc.NpcState.Attack, State("WaitingGuardLeft"));
        Assert.True(Get<PlayerExtendedController>("Player").IsDead);
    }

    [Fact]
    public void RacoonUnlocksItsSkinAndFollows()
    {
        // Reaching (0, 17) twice with a trip to (0, 30) in between must raise the master toast
        // only once.
        Play("wait 1", "goto 0 17", "wait 0.1", "goto 0 30", "wait 0.1", "goto 0 17", "wait 0.1");
        Assert.Equal(1, Toasts().Count(t => t == "You are the racoons' master"));
        Assert.True(Config.Snapshots[3].IsSkinUnlocked);

        // In racoon skin the racoon stops wandering and follows, staying 1.8 to 2 units from the
        // player at (0, 8).
        Play("call Player ChangeSkin Racoon", "goto 0 8", "wait 5");
        var racoon = Host.Find("Racoon");
        Assert.False(racoon.GetComponent<PrehistoricAnimals_WanderScript>().enabled);
        Assert.InRange(Vector3.Distance(racoon.transform.position, new Vector3(0, 0, 8)), 1.8f, 2f);
    }

    [Fact]
    public void NpcShowsSpeechAndStates()
    {
        Play("wait 0.1", "goto -20 6", "aim Dancer", "wait 0.1");
        var dancer = Get<DancerController>("Dancer");
        Assert.True(dancer.CheckPlayerDetection());
        // The speech canvas in child 0 copies the main camera's rotation, so it faces the viewer.
        Assert.Equal(Camera.main.transform.rotation, Host.Find("Dancer").transform.GetChild(0).rotation);
        Assert.False(dancer.OutlineComponent.enabled);

        var guard = Get<Npc>("WaitingGuardRight");
        var panel = guard.transform.GetChild(0).GetChild(0);
        // A sprite shows child 1 of the speech panel; ShowText for 0.5 s hides it at once and
        // hides the whole panel once the time has passed, checked here at 0.6 s.
        guard.ShowTextAndEmoji("Hi", new Sprite());
        Assert.True(panel.GetChild(1).gameObject.activeInHierarchy);
        Play("call WaitingGuardRight ShowText Bye 0.5", "wait 0.3");
        Assert.Equal("Bye", Said("WaitingGuardRight"));
        Assert.False(panel.GetChild(1).gameObject.activeSelf);
        Play("wait 0.3");
        Assert.False(panel.gameObject.activeSelf);

        Play("call WaitingGuardLeft ToChase");
        Assert.Equal("Run", Get<Npc>("WaitingGuardLeft").currentClipName);
        // At (-16, 10) the player is outside the dancer's detection.
        Play("goto -16 10");
        Assert.False(dancer.CheckPlayerDetection());
    }

    [Fact]
    public void SwordHitEndsInGameOverAndReload()
    {
        // At (20, 16) the guard's hit kills the player within 1.4 s, which disables control; Death
        // plays by 2.4 s, the game-over screen shows by 3.4 s, and by 5.4 s the player is alive
        // again.
        Play("wait 0.1", "goto 20 16", "wait 1.3");
        var player = Host.Find("Player");
        Assert.True(player.GetComponent<PlayerExtendedController>().IsDead);
        Assert.False(player.GetComponent<ThirdPersonController>().enabled);
        Play("wait 1");
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
        Play("wait 1");
        Assert.True(Host.Find("GameOverScreen").activeSelf);
        Play("wait 2");
        Assert.False(GameManager.Instance.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(Host.Find("Player").GetComponent<PlayerExtendedController>().IsDead);
    }

    [Fact]
    public void DungeonDoorShutsWhileTheGuardChases()
    {
        var joint = Host.Find("DoorJoint").transform;
        Play("wait 1.1");
        // The joint is open at 90 degrees at 1.1 s and swings to 0 once the chase starts; the
        // precision argument compares to one decimal place.
        Assert.Equal(90f, joint.localEulerAngles.y, 1);
        Play("goto 20 16", "wait 1.1");
        Assert.Equal(0f, joint.localEulerAngles.y, 1);
    }

    [Fact]
    public void SetRandomTargetPicksATaggedObject()
    {
        // settarget replies with the picked object's name, and any of the five objects tagged
        // Character may be chosen.
        Assert.Matches("^Success (BasicGuard|PatrollingGuard|Dancer|WaitingGuardLeft|WaitingGuardRight)$", host.Run("settarget Character"));
    }

    [Fact]
    public void ConfigsUnlockAndLookUp()
    {
        // Each unlock raises its own event once; CanUnlockClip finds the Dance snapshot by clip
        // name and hands it out for unlocking.
        int clips = 0, skins = 0;
        Config.OnClipUnlocked += _ => clips++;
        Config.OnSkinUnlocked += () => skins++;
        Assert.True(Config.CanUnlockClip("Dance", out var dance));
        Config.UnlockAnimation(dance);
        Config.UnlockSkin(SkinType.Racoon);
        Assert.Equal((1, 1, true, true), (clips, skins, dance.IsAnimationUnlocked, Config.GetSnapshot(SkinType.Racoon).IsSkinUnlocked));
        // Keybind texts are format strings whose {0} receives the sprite tag seen in the hint
        // text.
        Assert.Equal("Press {0} to scan", host.Scenes.keybinds.KeyBinds[KeybindAction.Scan].Text);
    }
}
