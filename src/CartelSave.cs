using System.Collections.Generic;

namespace CartelRising
{
    /// <summary>Your cartel's record: who the goons are, who they're hired to, and what's happened on the streets.</summary>
    internal sealed class CartelSave
    {
        /// <summary>False until you choose a name and colours: the cartel app on your phone is a briefing until you do.</summary>
        public bool   Founded { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Primary, Secondary and Emblem are stored raw; Cartel clamps them when reading.
        /// </summary>
        public int    Primary { get; set; } = 0;     // index into Cartel.Palette
        /// <summary>
        /// 7 is Black in Palette, the same as the guest mirror's default.
        /// </summary>
        public int    Secondary { get; set; } = 7;
        public int    Emblem { get; set; } = 0;

        /// <summary>Where the flag is (world-local x,y,z), once one's planted.</summary>
        public float[] Hq { get; set; }

        /// <summary>The goons: eight, but some may be dismissed.</summary>
        public List<GoonSave> Goons { get; set; } = new List<GoonSave>();

        // ---- the street ----

        public HitPlan Plan { get; set; }
        /// <summary>
        /// Compared against Clock.Now. -1, or any time already passed, means a hit can go down.
        /// </summary>
        public int NextHit { get; set; } = -1;       // day-minute they can act; -1 = they're ready to
        /// <summary>
        /// The app treats anything above 0 as payback still pending.
        /// </summary>
        public int RetaliateAt { get; set; } = -1;
        public int RetaliateRegion { get; set; } = -1;

        /// <summary>
        /// -1 sits below day 0, so these mark that nothing has happened yet.
        /// </summary>
        public int   LastWageDay { get; set; } = -1;
        public int   LastPoachDay { get; set; } = -1;
        public int   LastCollectDay { get; set; } = -1;

        // ---- tallies ----

        public int Hits { get; set; }
        public int HitsWon { get; set; }
        public int Defended { get; set; }
        public int Raided { get; set; }
        public int DealsBroken { get; set; }
        public int Poached { get; set; }
        /// <summary>
        /// Set by Found only while it is still -1; a re-skin keeps the first day.
        /// </summary>
        public int FoundedDay { get; set; } = -1;
        public float Collected { get; set; }
        public float Loot { get; set; }
        public float Wages { get; set; }
        public float InfluenceTaken { get; set; }

        /// <summary>
        /// JSON can still carry null for these lists, so Load checks them again.
        /// </summary>
        public List<TagSave> Tags { get; set; } = new List<TagSave>();
        public List<string>  Log { get; set; } = new List<string>();
    }
}
