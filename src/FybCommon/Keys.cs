using System.Text;
using UnityEngine;

namespace FybCommon;

/// <summary>The keyboard read raw, past the typing mute: for a mod's own text fields and menus.</summary>
public static class Keys
{
    public static bool RawDown(KeyCode k) => Input.GetKeyDown(k);
    public static bool RawHeld(KeyCode k) => Input.GetKey(k);

    /// <summary>What was typed this frame: letters (upper case with shift), digits, space, ' - . &amp; ! and '\b' for Backspace.</summary>
    public static string Typed(bool shift)
    {
        var sb = new StringBuilder();
        for (var k = KeyCode.A; k <= KeyCode.Z; k++)
            if (Input.GetKeyDown(k)) sb.Append((char)((shift ? 'A' : 'a') + (k - KeyCode.A)));
        for (var k = KeyCode.Alpha0; k <= KeyCode.Alpha9; k++)
            if (Input.GetKeyDown(k)) sb.Append(shift && k == KeyCode.Alpha1 ? '!' : shift && k == KeyCode.Alpha7 ? '&' : (char)('0' + (k - KeyCode.Alpha0)));
        if (Input.GetKeyDown(KeyCode.Space)) sb.Append(' ');
        if (Input.GetKeyDown(KeyCode.Quote)) sb.Append('\'');
        if (Input.GetKeyDown(KeyCode.Minus)) sb.Append('-');
        if (Input.GetKeyDown(KeyCode.Period)) sb.Append('.');
        if (Input.GetKeyDown(KeyCode.Exclaim)) sb.Append('!');
        if (Input.GetKeyDown(KeyCode.Ampersand)) sb.Append('&');
        if (Input.GetKeyDown(KeyCode.Backspace)) sb.Append('\b');
        return sb.ToString();
    }
}
