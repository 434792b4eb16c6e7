// Stand-in for Unity's Animator and NavMeshAgent: a named state whose normalized time grows over a
// one-second placeholder clip, and an agent that walks straight to its destination.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Avatar : Object { }
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        AnimatorStateInfo info;
        internal readonly Dictionary<string, bool> bools = new();
        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public string CurrentState => info.state;

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            // Without a time, a state that is already playing goes on.
            if (float.IsNegativeInfinity(normalizedTime) && info.state == stateName) return;
            info = new AnimatorStateInfo { state = stateName, normalizedTime = System.Math.Max(0, normalizedTime) };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => info;
        public void SetBool(string name, bool value) => bools[name] = value;
        public void Update(float deltaTime) => info.normalizedTime += deltaTime * speed;

        internal static void Step()
        {
            foreach (var a in Engine.Components<Animator>().Where(a => a.enabled))
                a.Update(Time.deltaTime);
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3? destination;
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        public bool pathPending => false;
        public bool isOnNavMesh => isActiveAndEnabled;
        public float remainingDistance => destination is { } d ? Vector3.Distance(Flat(transform.position), Flat(d)) : 0f;

        static Vector3 Flat(Vector3 v) => new(v.x, 0, v.z);

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            destination = null;
            return true;
        }

        internal static void Step()
        {
            foreach (var a in Engine.Components<NavMeshAgent>())
            {
                if (!a.isActiveAndEnabled || a.isStopped || a.destination is not { } d || a.remainingDistance <= a.stoppingDistance) continue;
                var from = a.transform.position;
                var way = Flat(d - from);
                float step = System.Math.Min(a.speed * Time.deltaTime, a.remainingDistance - a.stoppingDistance);
                if (step <= 0) continue;
                a.transform.position = from + way.normalized * step;
                a.transform.rotation = Quaternion.LookRotation(way);
            }
        }
    }
}
