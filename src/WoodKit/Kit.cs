using System;
using System.Collections.Generic;
using FybCommon;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace WoodKit;

/// <summary>
/// Placeable items: hold one and click the ground to set it down; look at a placed one to use it, hold right
/// click on it to pick it back up.
/// </summary>
public static class Kit
{
    public delegate bool UseHandler(Placement.Placed placed, RaycastHit hit, out string hint);

    public static Func<float> PriceMultiplier = () => 1f;
    /// <summary>With test keys on, gives the kit's items; None turns it off.</summary>
    public static KeyCode DevGiveKey = KeyCode.None;
    public static KeyCode RotateKey = KeyCode.R;
    /// <summary>By item id: runs while the player looks at a placed one. True means it took the use.</summary>
    public static readonly Dictionary<string, UseHandler> Use = new();
    public static event Action<Placement.Placed> Created;
    /// <summary>While true the kit takes no input.</summary>
    public static Func<bool> Busy = () => false;

    private const float Reach = 5f, PickUpHold = 1f;
    internal static string Hint;
    private static float _turn, _pickSince;
    private static Placement.Placed _picking;

    internal static void RaiseCreated(Placement.Placed p) => Created?.Invoke(p);

    /// <summary>The item in the player's hand, when it is one of the kit's.</summary>
    internal static ItemSpec Held() => Catalog.Get(PlayerSingleton<PlayerInventory>.Instance?.EquippedSlot?.ItemInstance?.ID);

    internal static void Frame()
    {
        Hint = null;
        if (Busy() || GameInput.IsTyping) { _picking = null; return; }
        if (FortifyApi.DevKeys && DevGiveKey != KeyCode.None && InputUtil.Down(DevGiveKey)) Placement.DevGive();
        var cam = Camera.main;
        if (cam == null || !Physics.Raycast(new Ray(cam.transform.position, cam.transform.forward), out var hit, Reach)) { _picking = null; return; }

        var placed = Placement.Of(hit.collider);
        if (placed != null)
        {
            if (!(Use.TryGetValue(placed.Spec.Id, out var use) && use(placed, hit, out Hint)))
                Hint = placed.Spec.Name + "    [Hold Right Click] Pick up";
            if (!Input.GetMouseButton(1)) { _picking = null; return; }
            if (_picking != placed) { _picking = placed; _pickSince = Time.unscaledTime; }
            else if (Time.unscaledTime - _pickSince >= PickUpHold) { Placement.PickUp(placed); _picking = null; }
            return;
        }
        _picking = null;

        var held = Held();
        if (held == null || hit.normal.y < 0.7f) return;
        if (InputUtil.Down(RotateKey)) _turn = (_turn + held.RotateStep) % 360f;
        Hint = $"[Left Click] Place {held.Name}    [{RotateKey}] Turn";
        if (Input.GetMouseButtonDown(0)) Placement.PlaceHeld(held, hit.point, _turn);
    }
}
