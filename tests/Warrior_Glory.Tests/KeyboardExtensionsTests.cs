/*
 * Tests the IsKeyDown and IsKeyHeld extensions on a BepInEx KeyboardShortcut: down needs the main
 * key and every modifier in the current frame, held stays true in later frames, and a shortcut on
 * None never fires.
 */
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace Warrior_Glory.Tests;

[Collection("Game")]
public class KeyboardExtensionsTests
{
    [Fact]
    public void Shortcut_FiresOnlyWithItsMainKeyAndEveryModifier()
    {
        // Releasing all keys both before and after keeps presses from one test out of the next.
        Input.ReleaseAll();
        try
        {
            var none = new KeyboardShortcut(KeyCode.None);
            var shortcut = new KeyboardShortcut(KeyCode.K, KeyCode.LeftShift, KeyCode.LeftControl);
            Input.Press(KeyCode.LeftShift);
            Input.Press(KeyCode.K);
            Assert.False(shortcut.IsKeyDown());
            Assert.False(shortcut.IsKeyHeld());

            Input.Press(KeyCode.LeftControl);
            Assert.True(shortcut.IsKeyDown());
            Assert.True(shortcut.IsKeyHeld());
            Assert.False(none.IsKeyDown());
            Assert.False(none.IsKeyHeld());

            // After a frame passes, the keys are still held but no longer newly down.
            Input.NextFrame();
            Assert.False(shortcut.IsKeyDown());
            Assert.True(shortcut.IsKeyHeld());
        }
        finally
        {
            Input.ReleaseAll();
        }
    }
}
