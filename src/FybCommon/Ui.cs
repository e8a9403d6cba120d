using UnityEngine;

namespace FybCommon;

/// <summary>Pictures in a mod's IMGUI screens.</summary>
public static class Ui
{
    public static void Image(Rect r, Texture texture) { if (texture != null) GUI.DrawTexture(r, texture); }
}
