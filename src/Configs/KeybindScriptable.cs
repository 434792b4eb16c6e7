/*
 * Holds an editor-authored list of key bindings and exposes it as a lookup by action.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Configs
{
    [CreateAssetMenu(fileName = "Keybinds", menuName = "Configs/Keybinds")]
    public class KeybindScriptable : ScriptableObject
    {
        [SerializeField] private List<KeyBind> keyBinds = new();

        private Dictionary<KeybindAction, KeyBind> _keyBindDictionary;

        /// <summary>
        /// Built once on first access, so later edits to the list are not seen. ToDictionary throws
        /// if two entries share an Action.
        /// </summary>
        public Dictionary<KeybindAction, KeyBind> KeyBinds => _keyBindDictionary ??=
            keyBinds.ToDictionary(k => k.Action, k => k);


        [System.Serializable]
        public class KeyBind
        {
            public string Text;
            public KeybindAction Action;
            public Sprite GamepadIcon;
            public Sprite KeyboardIcon;
        }
    }
}
