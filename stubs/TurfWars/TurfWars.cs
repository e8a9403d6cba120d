// Stand-in for the Turf Wars mod that the cartel links with by reflection: its crew (a name and one of eight
// colours), the blocks of town and who holds each, and the melon the game stand-in registers with --turfwars.
using System.Collections.Generic;
using MelonLoader;

[assembly: MelonInfo(typeof(FortifyTurfWars.TurfWarsMod), "Turf Wars", "1.0.0", "stand-in")]

namespace FortifyTurfWars
{
    public sealed class TurfWarsMod : MelonMod { }

    public sealed class Block
    {
        public int Region;
        /// <summary>0 is the player's crew; any other number a rival's.</summary>
        public int Owner;
    }

    public sealed class TurfSave
    {
        public string CrewName { get; set; }
        /// <summary>An index into Turf Wars' eight colours.</summary>
        public int CrewColour { get; set; }
    }

    public static class Turf
    {
        public static List<Block> Blocks = new();
        public static TurfSave State = new() { CrewName = "The Crew", CrewColour = 4 };
        /// <summary>Repaints the crew's flags in its colour; the stand-in has no flags of its own to repaint.</summary>
        public static void RefreshYourFlags() { }
    }
}
