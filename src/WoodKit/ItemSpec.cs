using System;
using UnityEngine;

namespace WoodKit;

public enum PlaceKind { Ground }

/// <summary>A placeable item: how it's sold, how it's built and how it sits.</summary>
public sealed class ItemSpec
{
    public string Id, Name, Description;
    public PlaceKind Kind;
    public float Price;
    /// <summary>Degrees the rotate key turns the next placement.</summary>
    public float RotateStep;
    public Color IconColor;
    public Func<GameObject> BuildModel;
    /// <summary>How far above the clicked point the item's root sits.</summary>
    public float FitLift;
    /// <summary>Built once from BuildModel and kept inactive; every placed copy is cloned from it.</summary>
    public GameObject Template;
}
