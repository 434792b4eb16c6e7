using System.Collections.Generic;
using Configs;
using Managers;
using TMPro;
using UnityEngine;

namespace Managers
{
    /// <summary>
    /// Shows on-screen hints for keybind actions; each action appears at most once until the hints
    /// are cleared.
    /// </summary>
    public class KeybindHintManager : MonoBehaviour
    {
        [SerializeField] private GameObject frame;
        [SerializeField] private KeybindScriptable config;
        [SerializeField] private TextMeshProUGUI text;

        public static KeybindHintManager Instance { get; private set; }

        // Stores keybinds currently being displayed
        private HashSet<KeybindAction> _activeKeybinds = new();

        private void Awake()
        {
            Instance = this;
        }

        public void AddKeybindHint(KeybindAction action)
        {
            // Retrieve keybind from the configuration
            config.KeyBinds.TryGetValue(action, out var keybind);
            // Actions missing from the config are skipped silently, so no hint line is added for
            // them.
            if (keybind == null) return;

            // Check if the keybind is already displayed
            if (_activeKeybinds.Contains(action))
                return;

            // Generate keybind text
            var keybindText = GenerateKeybindIconText(keybind);

            // Append to the displayed text
            if (text.text != string.Empty)
            {
                // The newline goes before the new entry, so single additions never leave a
                // trailing blank line.
                text.text += "\n";
            }

            text.text += keybindText;

            // Update the active keybinds
            _activeKeybinds.Add(action);
            // The frame stays hidden while no text has been built.
            frame.SetActive(text.text!=string.Empty);
        }

        public void ClearKeybindHints()
        {
            frame.SetActive(false);
            text.text = ""; // Clear displayed text
            _activeKeybinds.Clear(); // Clear stored keybinds
        }

        private string GenerateKeybindIconText(KeybindScriptable.KeyBind keyBind)
        {
            // Icons follow the active control scheme only when the hint is built; switching
            // devices later does not refresh the text already shown.
            var iconSprite = InputManager.Instance.IsCurrentDeviceMouse ? keyBind.KeyboardIcon : keyBind.GamepadIcon;

            var iconMarkdown = $"<size=150%><sprite name=\"{iconSprite.name}\"/></size>";
            // Text is a format string whose {0} is replaced by the sprite tag, e.g. "Press {0} to
            // scan".
            return string.Format(keyBind.Text, iconMarkdown);
        }

        public void AddKeybindHints(KeybindAction[] actions)
        {
            // Replaces the whole hint set instead of appending, so earlier hints are dropped.
            text.text = string.Empty; // Clear displayed text
            _activeKeybinds.Clear();
            
            foreach (var action in actions)
            {
                // Retrieve keybind from the configuration
                config.KeyBinds.TryGetValue(action, out var keybind);
                if (keybind == null) continue;

                // Check if the keybind is already displayed
                if (_activeKeybinds.Contains(action))
                    continue;

                // Generate keybind text
                var keybindText = GenerateKeybindIconText(keybind);

                // Append to the displayed text
                text.text += (text.text != string.Empty ? "\n" : "") + keybindText;

                // Update the active keybinds
                _activeKeybinds.Add(action);
            }
            
            frame.SetActive(text.text != string.Empty);
        }

        public void HideKeybindHint()
        {
            frame.SetActive(false);
            ClearKeybindHints();
        }

        public void AddDefaultStateKeybinds()
        {
            ClearKeybindHints();
            // The order of these calls sets the top-to-bottom order of the hints.
            AddKeybindHint(KeybindAction.SkinRadial);
            AddKeybindHint(KeybindAction.AnimationRadial);
            AddKeybindHint(KeybindAction.Scan);
        }

    }
}
