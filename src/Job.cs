namespace CartelRising;

/// <summary>What a hired goon does. Saved as its number, and Book's job buttons are in this order.</summary>
internal enum Job { Headquarters = 0, Bodyguard, Guard, Patrol, Collector, HitSquad }
