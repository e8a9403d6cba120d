using System.Collections.Generic;
using Il2CppScheduleOne.AvatarFramework.Equipping;
using UnityEngine;

namespace CartelRising;

/// <summary>What a goon can carry: fists, the game's handguns, and whichever melee weapons the game has.</summary>
internal static class Arms
{
    internal sealed class Arm
    {
        public string Name;
        /// <summary>The game's weapon asset; null for bare fists.</summary>
        public string Path;
        public int Price;
        public int Power;
        public bool Melee;
    }

    /// <summary>Fists first: a save's unknown or missing arm reads as index 0.</summary>
    public static readonly List<Arm> All = new()
    {
        new Arm { Name = "Fists" },
        new Arm { Name = "M1911", Path = "Avatar/Equippables/M1911", Price = 1200, Power = 5 },
        new Arm { Name = "Revolver", Path = "Avatar/Equippables/Revolver", Price = 2000, Power = 7 },
    };

    /// <summary>The melee weapons a goon may take up, where the game has their asset.</summary>
    private static readonly Arm[] MeleeKinds =
    {
        new Arm { Name = "Knife", Path = "Avatar/Equippables/Knife", Price = 250, Power = 2, Melee = true },
        new Arm { Name = "Baseball bat", Path = "Avatar/Equippables/BaseballBat", Price = 300, Power = 3, Melee = true },
        new Arm { Name = "Machete", Path = "Avatar/Equippables/Machete", Price = 450, Power = 3, Melee = true },
        new Arm { Name = "Frying pan", Path = "Avatar/Equippables/FryingPan", Price = 150, Power = 2, Melee = true },
    };

    /// <summary>Adds each melee weapon the game has, once.</summary>
    public static void FindMelee()
    {
        foreach (var m in MeleeKinds)
            if (IndexOf(m.Name) < 0 && Resolve(m.Path) != null) All.Add(m);
    }

    public static Arm Get(int i) => i >= 0 && i < All.Count ? All[i] : All[0];

    public static int IndexOf(string name) => All.FindIndex(a => a.Name == name);

    /// <summary>The game's weapon asset, as CombatBehaviour.SetWeapon takes it; null when the game has none there.</summary>
    public static AvatarWeapon Resolve(string path) => Resources.Load<AvatarWeapon>(path);
}
