using UnityEngine;

namespace CartelRising;

/// <summary>Just a GameObject, wrapped as an entity.</summary>
internal sealed class GoEntity : S1API.Entities.Interfaces.IEntity
{
    /// <summary>
    /// This wraps an existing object and holds no other state.
    /// </summary>
    private readonly GameObject _go;
    public GameObject gameObject => _go;
    /// <summary>
    /// This is the world position, not the position relative to the parent.
    /// </summary>
    public Vector3 Position { get => _go.transform.position; set => _go.transform.position = value; }
    /// <summary>
    /// Scale reads only x. Setting it makes the scale uniform on all three axes.
    /// </summary>
    public float Scale { get => _go.transform.localScale.x; set => _go.transform.localScale = Vector3.one * value; }
    public GoEntity(GameObject go) { _go = go; }
}

/// <summary>The goon in slot 0.</summary>
public sealed class Goon0 : GoonNpc { internal override int Slot => 0; }

/// <summary>The goon in slot 1.</summary>
public sealed class Goon1 : GoonNpc { internal override int Slot => 1; }

/// <summary>The goon in slot 2.</summary>
public sealed class Goon2 : GoonNpc { internal override int Slot => 2; }

/// <summary>The goon in slot 3.</summary>
public sealed class Goon3 : GoonNpc { internal override int Slot => 3; }

/// <summary>The goon in slot 4.</summary>
public sealed class Goon4 : GoonNpc { internal override int Slot => 4; }

/// <summary>The goon in slot 5.</summary>
public sealed class Goon5 : GoonNpc { internal override int Slot => 5; }

/// <summary>The goon in slot 6.</summary>
public sealed class Goon6 : GoonNpc { internal override int Slot => 6; }

/// <summary>The goon in slot 7.</summary>
public sealed class Goon7 : GoonNpc { internal override int Slot => 7; }
