// Stand-in for Unity Behavior's action nodes: Action, Status, BlackboardVariable<T>, NodeDescription
// and SerializableGUID. Tick runs a node once, as a graph agent does each frame.
using System;

namespace Unity.Behavior
{
    public enum Status { Uninitialized, Running, Success, Failure, Waiting, Interrupted }

    public abstract class Action
    {
        protected virtual Status OnUpdate() => Status.Success;
        public Status Tick() => OnUpdate();
    }

    public class BlackboardVariable<T>
    {
        public T Value { get; set; }
        public BlackboardVariable(T value = default) { Value = value; }
        public static implicit operator T(BlackboardVariable<T> variable) => variable.Value;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeDescription : Attribute
    {
        public NodeDescription(string name = "", string description = "", string story = "", string category = "", string id = "") { }
    }
}

namespace Unity.Behavior.GraphFramework
{
    public struct SerializableGUID { }
}
