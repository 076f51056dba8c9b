/*
 * Adds KeyboardShortcut checks against Unity input. They return false when the main key is None;
 * otherwise the main key and every listed modifier must be pressed, and unlisted extra keys are
 * not checked.
 */
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace Warrior_Glory;

public static class KeyboardExtensions
{
    /// <summary>
    /// GetKeyDown makes this true only on the press frame.
    /// </summary>
    public static bool IsKeyDown(this KeyboardShortcut shortcut) 
      => !shortcut.MainKey.Equals(KeyCode.None) && UnityEngine.Input.GetKeyDown(shortcut.MainKey) && shortcut.Modifiers.All(UnityEngine.Input.GetKey);
    public static bool IsKeyHeld(this KeyboardShortcut shortcut) 
          => !shortcut.MainKey.Equals(KeyCode.None) && UnityEngine.Input.GetKey(shortcut.MainKey) && shortcut.Modifiers.All(UnityEngine.Input.GetKey);
}
