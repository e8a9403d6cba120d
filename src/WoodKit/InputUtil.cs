using Il2CppScheduleOne;
using UnityEngine;

namespace WoodKit;

public static class InputUtil
{
    /// <summary>The key went down this frame and the game isn't muted for typing.</summary>
    public static bool Down(KeyCode k) => !GameInput.IsTyping && Input.GetKeyDown(k);
}
