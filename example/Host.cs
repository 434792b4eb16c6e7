using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using NPCs;
using TMPro;
using Unity.Behavior;
using Unity.Behavior.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the game: builds its scenes, starts it, and turns typed commands into
/// frames and input.
/// </summary>
public class Host
{
    public const float FrameTime = 1f / 30f;
    static readonly string[] Actions = { "Move", "Look", "Jump", "Sprint", "Scan", "Copy", "RadialSkin", "RadialAnimation" };

    static bool ranBefore;
    public readonly GameScenes Scenes;

    public Host()
    {
        Engine.Reset();
        // A second game in one process gets new UniTask runners, as Unity's domain reload gives.
        if (ranBefore)
        {
            var loop = PlayerLoop.GetCurrentPlayerLoop();
            PlayerLoopHelper.Initialize(ref loop);
        }
        ranBefore = true;
        Scenes = new GameScenes();
        Scenes.Register();
        Engine.Start();
    }

    public static GameObject Find(string name) => GameObject.Find(name) ?? throw new ArgumentException("No object named " + name);
    static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    /// <summary>Runs one command and returns what it shows.</summary>
    public string Run(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w[0])
        {
            case "wait":
                for (float t = 0; t < F(1) - 1e-4f; t += FrameTime) Engine.Frame(FrameTime);
                return "";
            case "goto":
                Player.transform.position = new Vector3(F(1), 0, F(2));
                return "";
            case "aim":
                var cam = Camera.main.transform;
                cam.position = Player.transform.position + Vector3.up * 1.6f;
                cam.rotation = Quaternion.LookRotation(Find(w[1]).transform.position + Vector3.up - cam.position);
                return "";
            case "scheme":
                Player.GetComponent<PlayerInput>().currentControlScheme = w[1];
                return "";
            case "click":
                return EventSystem.current.PointerClick(Find(w[1])) ? "" : w[1] + " can't be reached";
            case "hover":
                return EventSystem.current.PointerEnter(Find(w[1])) ? "" : w[1] + " can't be reached";
            case "nav":
                EventSystem.current.Move(Enum.Parse<MoveDirection>(w[1], true));
                return "";
            case "call":
                return Call(Find(w[1]), w[2], w.Skip(3).ToArray());
            case "settarget":
                var action = new SetRandomTargetAction { Target = new BlackboardVariable<GameObject>(), TagValue = new BlackboardVariable<string>(w[1]) };
                var status = action.Tick();
                return $"{status} {(action.Target.Value != null ? action.Target.Value.name : "no target")}";
            case "show":
                return Show(w.Length > 1 ? Find(w[1]) : null);
            default:
                if (!Actions.Contains(w[0])) return "Unknown command: " + w[0];
                Player.GetComponent<PlayerInput>().Send(w[0], w.Length > 2 ? new Vector2(F(1), F(2)) : true);
                return "";
        }
    }

    static string Call(GameObject target, string method, string[] args)
    {
        foreach (var script in target.GetComponents<MonoBehaviour>())
        {
            var m = script.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length >= args.Length
                && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
            if (m == null) continue;
            var values = m.GetParameters().Select((p, i) => i >= args.Length ? p.DefaultValue
                : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
                : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            var result = m.Invoke(script, values);
            return m.ReturnType == typeof(void) || result is not IConvertible ? "" : result.ToString();
        }
        return $"No public method {method} on {target.name}";
    }

    static string Show(GameObject root)
    {
        var s = new StringBuilder();
        if (root == null)
        {
            s.AppendLine(FormattableString.Invariant($"{SceneManager.GetActiveScene().name}  time {Time.time:0.##}s  timeScale {Time.timeScale}  cursor {Cursor.lockState}"));
            foreach (var g in SceneManager.GetActiveScene().GetRootGameObjects()) Draw(g, 0, s);
        }
        else Draw(root, 0, s);
        return s.ToString().TrimEnd();
    }

    static void Draw(GameObject g, int depth, StringBuilder s)
    {
        if (!g.activeSelf) return;
        var t = g.transform;
        s.Append(new string(' ', depth * 2)).Append(g.name).Append(' ').Append(t.position);
        if (Quaternion.Angle(t.rotation, Quaternion.identity) > 0.5f) s.Append(" rot ").Append(t.eulerAngles);
        if (t.localScale != Vector3.one) s.Append(" scale ").Append(t.localScale);
        if (g.GetComponent<Animator>() is { } a && a.CurrentState != null) s.Append(" anim=").Append(a.CurrentState);
        if (g.GetComponent<TextMeshProUGUI>() is { } text) s.Append(" text=\"").Append(text.text.Replace("\n", "\\n")).Append('"');
        if (g.GetComponent<CanvasGroup>() is { } group) s.Append(" alpha=").Append(group.alpha.ToString("0.##", CultureInfo.InvariantCulture));
        if (g.GetComponent<Button>() is { } button) s.Append(" interactable=").Append(button.interactable);
        if (g.GetComponent<Outline>() is { enabled: true }) s.Append(" outlined");
        if (g.GetComponent<Npc>() is { } npc) s.Append(" state=").Append(npc.CurrentNpcState);
        s.AppendLine();
        foreach (Transform child in t) Draw(child.gameObject, depth + 1, s);
    }
}
