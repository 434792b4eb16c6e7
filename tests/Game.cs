/*
 * Gives each test its own Host, runs typed command lines through it in order via Play, and reads
 * results back by finding scene objects by name.
 */
using System.Linq;
using Configs;
using NPCs;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new game for each test, played with the commands a player types.</summary>
public abstract class Game
{
    protected readonly Host host = new();
    protected AnimationSnapshotConfig Config => host.Scenes.snapshots;

    protected void Play(params string[] lines)
    {
        foreach (var line in lines) host.Run(line);
    }

    protected static T Get<T>(string name) => Host.Find(name).GetComponent<T>();
    protected static Npc.NpcState State(string npc) => Get<Npc>(npc).CurrentNpcState;
    protected static string Said(string npc) => Host.Find(npc).GetComponentInChildren<TextMeshProUGUI>(true).text;

    /// <summary>
    /// Only texts whose direct parent is named Toaster(Clone) count, so hint and menu texts on the
    /// same canvas are left out.
    /// </summary>
    protected static string[] Toasts() => Host.Find("Canvas").GetComponentsInChildren<TextMeshProUGUI>()
        .Where(t => t.transform.parent.name == "Toaster(Clone)").Select(t => t.text).ToArray();
}
