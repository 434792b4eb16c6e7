/*
 * Behavior-graph action node that picks a random object carrying the given tag and stores it in
 * the blackboard target. It fails, leaving the target untouched, when no object has that tag.
 */
using System;
using SerializableGUID = Unity.Behavior.GraphFramework.SerializableGUID;
using UnityEngine;
using Action = Unity.Behavior.Action;
using Unity.Properties;

namespace Unity.Behavior.Example
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "Set Random Target", description: "Assigns a target to a random object matching a given tag.", story: "Set Random Target [Target] From Tag [TagValue]", category: "", id: "4daff47ae1c14ec780056d158e5e0953")]
    public partial class SetRandomTargetAction : Action
    {
        [SerializeReference] public BlackboardVariable<GameObject> Target;
        [SerializeReference] public BlackboardVariable<string> TagValue;

        protected override Status OnUpdate()
        {
            // The scene is searched anew on every update, so repeated runs can pick different
            // targets.
            GameObject[] targets = GameObject.FindGameObjectsWithTag(TagValue);

            if (targets == null || targets.Length == 0)
            {
                return Status.Failure;
            }

            // The integer Range excludes its upper bound: with 3 targets the index is 0, 1 or 2.
            int randomIndex = UnityEngine.Random.Range(0, targets.Length);
            Target.Value = targets[randomIndex];

            return Status.Success;
        }
    }
}
