/*
 * Holds the option tables that map display keys to avatar asset paths, and turns a saved per-slot
 * look into a goon's resolved appearance. LookOf picks a slot's look from the save on the host, or
 * from GuestLooks on a guest. Sync encodes that look and compares it with the Applied cache. Only
 * for changed slots does it call Resolve over the authored default and then Rename. Encode and
 * Decode handle a 17-field '~'-separated string, which ToShare joins per slot with ';' and
 * FromShare splits again on the guest.
 */
using System;
using System.Globalization;
using System.Text;
using FybCommon;
using UnityEngine;

namespace CartelRising;

/// <summary>
/// Goon appearances: the option tables, laying a saved look over a goon's authored look,
/// and the save/share string format.
/// </summary>
static class Looks
{
    /// <summary>
    /// A look stores this key to mean the slot is empty. It matches the "None" entry of each
    /// optional table, whose path is null, so resolving it clears the authored item rather than
    /// keeping it.
    /// </summary>
    public const string NoneKey = "None";

    // ---- the option tables (shared UI) --------------------------------------------------------
    internal sealed class Opt
    {
        /// <summary>
        /// Key is what gets saved and shown. Path is the avatar asset path it resolves to, or null
        /// for a "None" entry.
        /// </summary>
        public string Key;
        public string Path;
        public Opt(string key, string path)
        {
            Key = key;
            Path = path;
        }
    }

    /// <summary>
    /// The required tables (hair, face, top, pants) have no None entry, so every key in them
    /// resolves to a real asset. The optional tables (beards, jackets, hats, glasses, chains) all
    /// start with a None entry at index 0.
    /// </summary>
    public static readonly Opt[] Hair =
    {
        new Opt("Close buzz", "Avatar/Hair/closebuzzcut/CloseBuzzCut"),
        new Opt("Buzz cut", "Avatar/Hair/Buzzcut/Buzzcut"),
        new Opt("Spiky", "Avatar/Hair/Spiky/Spiky"),
        new Opt("Afro", "Avatar/Hair/afro/Afro"),
        new Opt("Balding", "Avatar/Hair/balding/Balding"),
        new Opt("Bun", "Avatar/Hair/bun/Bun"),
        new Opt("Double top knot", "Avatar/Hair/doubletopknot/DoubleTopKnot"),
        new Opt("Fringe ponytail", "Avatar/Hair/fringeponytail/FringePonyTail"),
        new Opt("High bun", "Avatar/Hair/highbun/HighBun"),
        new Opt("Long curly", "Avatar/Hair/longcurly/LongCurly"),
        new Opt("Long slicked", "Avatar/Hair/longslicked/LongSlicked"),
        new Opt("Low bun", "Avatar/Hair/lowbun/LowBun"),
        new Opt("Messy bob", "Avatar/Hair/messybob/MessyBob"),
        new Opt("Mid fringe", "Avatar/Hair/midfringe/MidFringe"),
        new Opt("Mohawk", "Avatar/Hair/mohawk/Mohawk"),
        new Opt("Peaked", "Avatar/Hair/peaked/Peaked"),
        new Opt("Receding", "Avatar/Hair/receding/Receding"),
        new Opt("Side part bob", "Avatar/Hair/sidepartbob/SidePartBob"),
        new Opt("Tony", "Avatar/Hair/tony/Tony"),
    };
    public static readonly Opt[] Faces =
    {
        new Opt("Neutral", "Avatar/Layers/Face/Face_Neutral"),
        new Opt("Smile", "Avatar/Layers/Face/Face_Smile"),
        new Opt("Slight smile", "Avatar/Layers/Face/Face_SlightSmile"),
        new Opt("Agitated", "Avatar/Layers/Face/Face_Agitated"),
        new Opt("Slight frown", "Avatar/Layers/Face/Face_SlightFrown"),
        new Opt("Smug pout", "Avatar/Layers/Face/Face_SmugPout"),
        new Opt("Neutral pout", "Avatar/Layers/Face/Face_NeutralPout"),
        new Opt("Open smile", "Avatar/Layers/Face/Face_OpenMouthSmile"),
    };
    public static readonly Opt[] Beards =
    {
        new Opt("None", null),
        new Opt("Goatee", "Avatar/Layers/Face/FacialHair_Goatee"),
        new Opt("Stubble", "Avatar/Layers/Face/FacialHair_Stubble"),
    };
    public static readonly Opt[] Tops =
    {
        new Opt("T-shirt", "Avatar/Layers/Top/T-Shirt"),
        new Opt("V-neck", "Avatar/Layers/Top/V-Neck"),
        new Opt("Tucked T-shirt", "Avatar/Layers/Top/Tucked T-Shirt"),
        new Opt("Button-up", "Avatar/Layers/Top/Buttonup"),
        new Opt("Rolled button-up", "Avatar/Layers/Top/RolledButtonUp"),
        new Opt("Flannel", "Avatar/Layers/Top/FlannelButtonUp"),
    };
    public static readonly Opt[] Pants =
    {
        new Opt("Cargo pants", "Avatar/Layers/Bottom/CargoPants"),
        new Opt("Jeans", "Avatar/Layers/Bottom/Jeans"),
        new Opt("Jorts", "Avatar/Layers/Bottom/Jorts"),
    };
    public static readonly Opt[] Jackets =
    {
        new Opt("None", null),
        new Opt("Blazer", "Avatar/Accessories/Chest/Blazer/Blazer"),
        new Opt("Collar jacket", "Avatar/Accessories/Chest/CollarJacket/CollarJacket"),
        new Opt("Open vest", "Avatar/Accessories/Chest/OpenVest/OpenVest"),
    };
    public static readonly Opt[] Hats =
    {
        new Opt("None", null),
        new Opt("Cap", "Avatar/Accessories/Head/Cap/Cap"),
        new Opt("Beanie", "Avatar/Accessories/Head/Beanie/Beanie"),
        new Opt("Flat cap", "Avatar/Accessories/Head/FlatCap/FlatCap"),
        new Opt("Porkpie hat", "Avatar/Accessories/Head/PorkpieHat/PorkpieHat"),
        new Opt("Bucket hat", "Avatar/Accessories/Head/BucketHat/BucketHat"),
    };
    public static readonly Opt[] Glasses =
    {
        new Opt("None", null),
        new Opt("Oakleys", "Avatar/Accessories/Head/Oakleys/Oakleys"),
        new Opt("Legend shades", "Avatar/Accessories/Head/LegendSunglasses/LegendSunglasses"),
        new Opt("Rectangle frames", "Avatar/Accessories/Head/RectangleFrameGlasses/RectangleFrameGlasses"),
        new Opt("Small round", "Avatar/Accessories/Head/SmallRoundGlasses/SmallRoundGlasses"),
    };
    public static readonly Opt[] Chains =
    {
        new Opt("None", null),
        new Opt("Gold chain", "Avatar/Accessories/Neck/GoldChain/GoldChain"),
    };

    /// <summary>
    /// Looks store an index into this table, not the colour itself, so reordering entries changes
    /// every saved hair colour. Resolve ignores indices outside 0..Length-1.
    /// </summary>
    public static readonly (string, Color)[] HairColours =
    {
        ("Black", new Color(0.07f, 0.06f, 0.05f)),
        ("Dark brown", new Color(0.17f, 0.10f, 0.06f)),
        ("Brown", new Color(0.32f, 0.20f, 0.11f)),
        ("Auburn", new Color(0.42f, 0.16f, 0.08f)),
        ("Ginger", new Color(0.70f, 0.33f, 0.13f)),
        ("Blonde", new Color(0.82f, 0.66f, 0.38f)),
        ("Platinum", new Color(0.92f, 0.88f, 0.80f)),
        ("Grey", new Color(0.52f, 0.52f, 0.52f)),
        ("White", new Color(0.92f, 0.92f, 0.92f)),
    };

    /// <summary>
    /// Skin is also stored as an index. The byte-valued Color32 matches Recruit.Skin, while hair
    /// colours use float Color to match Recruit.HairColor.
    /// </summary>
    public static readonly (string, Color32)[] SkinTones =
    {
        ("Very light", new Color32(236, 200, 172, 255)),
        ("Light", new Color32(220, 176, 140, 255)),
        ("Light tan", new Color32(196, 150, 112, 255)),
        ("Tan", new Color32(170, 124, 90, 255)),
        ("Medium", new Color32(150, 108, 78, 255)),
        ("Brown", new Color32(120, 84, 60, 255)),
        ("Dark brown", new Color32(94, 64, 46, 255)),
        ("Deep", new Color32(66, 44, 32, 255)),
    };

    /// <summary>
    /// Resolve clamps a saved height into these bounds. Random only produces 0.94 to 1.08, which is
    /// inside them.
    /// </summary>
    public const float MinHeight = 0.9f;
    public const float MaxHeight = 1.1f;


    // ---- look -> resolved goon ----------------------------------------------------------------
    /// <summary>Look saved for a goon slot. Host: its own data. Guest: pushed over by the host.</summary>
    internal static GoonLook LookOf(int slot)
    {
        // On a guest the look comes from what the host last shared. The bounds check makes an
        // out-of-range slot give null instead of throwing.
        if (FortifyApi.IsGuest)
        {
            return slot >= 0 && slot < GuestLooks.Length ? GuestLooks[slot] : null;
        }

        // The null-conditional gives null when the slot has no save, and Resolve treats null as
        // the authored look.
        return Crew.Save(slot)?.Look;
    }

    /// <summary>
    /// Holds the last encoded look applied per slot. Entries start null, and an empty look encodes
    /// to "", so the first Sync resolves every slot.
    /// </summary>
    private static readonly string[] Applied = new string[Cartel.Slots];
    /// <summary>
    /// Looks decoded from the host's share string; FromShare fills it and ResetGuest clears it.
    /// </summary>
    private static readonly GoonLook[] GuestLooks = new GoonLook[Cartel.Slots];

    /// <summary>
    /// Linear search by key. A null key, an unknown key and the "None" key all return null, so
    /// callers cannot tell the three apart from the result.
    /// </summary>
    internal static string PathOf(Opt[] list, string key)
    {
        if (key == null)
        {
            return null;
        }

        foreach (Opt o in list)
        {
            if (o.Key == key)
            {
                return o.Path;
            }
        }

        return null;
    }

    /// <summary>
    /// Reverse of PathOf. A null or empty path is normalised to null so it matches the None entry,
    /// and the match ignores case. Returns -1 when no entry has the path.
    /// </summary>
    internal static int IndexOfPath(Opt[] list, string path)
    {
        for (int i = 0; i < list.Length; i++)
        {
            if (string.Equals(list[i].Path, string.IsNullOrEmpty(path) ? null : path, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>Authored data with the look laid on top (item keys -> game asset paths).</summary>
    internal static void Resolve(Recruit into, Recruit d, GoonLook l)
    {
        // Starts from a full copy of the authored look, so any field the saved look leaves unset
        // keeps its authored value.
        into.CopyLook(d);
        if (l == null)
        {
            return;
        }

        // Whitespace-only names count as unset, so a blank name falls back to the authored name.
        if (!string.IsNullOrWhiteSpace(l.First))
        {
            into.First = l.First;
        }

        if (!string.IsNullOrWhiteSpace(l.Last))
        {
            into.Last = l.Last;
        }

        if (!string.IsNullOrWhiteSpace(l.Nick))
        {
            into.Nick = l.Nick;
        }

        if (l.Hair != null)
        {
            // Required slots fall back to the current value when the key is unknown, so a stale
            // key never leaves the slot empty.
            into.Hair = PathOf(Hair, l.Hair) ?? into.Hair;
        }

        // A negative index, such as -1, leaves the authored hair colour.
        if (l.HairColor >= 0 && l.HairColor < HairColours.Length)
        {
            into.HairColor = HairColours[l.HairColor].Item2;
        }

        if (l.Skin >= 0 && l.Skin < SkinTones.Length)
        {
            into.Skin = SkinTones[l.Skin].Item2;
        }

        if (l.Face != null)
        {
            into.Face = PathOf(Faces, l.Face) ?? into.Face;
        }

        if (l.Beard != null)
        {
            // Optional slots take the lookup result directly. "None" or an unknown key gives null
            // and removes the authored item, while a null key in the look keeps it.
            into.Beard = PathOf(Beards, l.Beard);
        }

        if (l.Top != null)
        {
            into.Top = PathOf(Tops, l.Top) ?? into.Top;
        }

        // Palette is indexed like the local colour tables. -1 keeps the authored TopColor, which
        // may be null to mean the shirt's own colour.
        if (l.TopColor >= 0 && l.TopColor < Cartel.Palette.Length)
        {
            into.TopColor = Cartel.Palette[l.TopColor].Item2;
        }

        if (l.Jacket != null)
        {
            into.Jacket = PathOf(Jackets, l.Jacket);
        }

        if (l.Hat != null)
        {
            into.Hat = PathOf(Hats, l.Hat);
        }

        if (l.Glasses != null)
        {
            into.Glasses = PathOf(Glasses, l.Glasses);
        }

        if (l.Neck != null)
        {
            into.Neck = PathOf(Chains, l.Neck);
        }

        if (l.Pants != null)
        {
            into.Pants = PathOf(Pants, l.Pants) ?? into.Pants;
        }

        // A zero height, which Decode yields for an unparsable field, counts as unset. Any other
        // value is clamped, e.g. 1.3 becomes 1.1.
        if (l.Height > 0f)
        {
            into.Height = Mathf.Clamp(l.Height, MinHeight, MaxHeight);
        }

        // A negative weight keeps the authored value; anything else is clamped into 0..1, so 0 is
        // a valid saved weight.
        if (l.Weight >= 0f)
        {
            into.Weight = Mathf.Clamp01(l.Weight);
        }
    }

    /// <summary>Re-resolve every goon whose look changed; force re-resolves them all.</summary>
    public static void Sync(bool force = false)
    {
        // Tracks whether any slot changed, so LookVersion moves at most once per call.
        bool any = false;
        // Bounded by both the roster size and the slot count, since Applied and GuestLooks are
        // sized by Cartel.Slots.
        for (int i = 0; i < Roster.All.Length && i < Cartel.Slots; i++)
        {
            GoonLook l = LookOf(i);
            // A missing or empty look encodes to "", so a slot that stays empty is skipped.
            string enc = l == null || l.IsEmpty ? "" : Encode(l);
            // Comparing the encoded strings is the change test; force bypasses it and re-resolves
            // every slot.
            if (!force && Applied[i] == enc)
            {
                continue;
            }

            Applied[i] = enc;
            // Resolve writes into the live roster entry starting from its untouched default, so
            // applied looks never build up on top of earlier ones.
            Resolve(Roster.All[i], Roster.Defaults[i], l);
            Rename(i);
            any = true;
        }

        if (any)
        {
            Cartel.LookVersion++;
        }
    }

    /// <summary>Keep the goon's NPC names in line with the resolved look.</summary>
    public static void Rename(int i)
    {
        // Any exception from reading the NPC or the roster entry is swallowed, so Sync carries on
        // to later slots.
        try
        {
            GoonNpc npc = Crew.Npcs[i];
            Recruit r = Roster.All[i];
            if (npc != null && npc.gameObject != null)
            {
                // Names are written only when they differ, so an unchanged NPC is left alone.
                if (npc.FirstName != r.First)
                {
                    npc.FirstName = r.First;
                }

                if (npc.LastName != r.Last)
                {
                    npc.LastName = r.Last;
                }
            }
        }
        catch
        {
        }
    }

    // ---- random + save string -----------------------------------------------------------------
    public static GoonLook Random(GoonLook keepNames)
    {
        // A fresh unseeded generator per call, so a result cannot be reproduced from a seed.
        var r = new System.Random();
        GoonLook l = new GoonLook();
        // Names carry over from keepNames when it is given. When it is null they stay null, and
        // Resolve keeps the authored names.
        l.First = keepNames?.First;
        l.Last = keepNames?.Last;
        l.Nick = keepNames?.Nick;
        l.Hair = Hair[r.Next(Hair.Length)].Key;
        l.HairColor = r.Next(HairColours.Length);
        l.Skin = r.Next(SkinTones.Length);
        l.Face = Faces[r.Next(Faces.Length)].Key;
        l.Beard = Beards[r.Next(Beards.Length)].Key;
        l.Top = Tops[r.Next(Tops.Length)].Key;
        // One call in three picks a palette colour; otherwise -1 keeps the shirt's own colour.
        l.TopColor = r.Next(3) == 0 ? r.Next(Cartel.Palette.Length) : -1;
        l.Jacket = Jackets[r.Next(Jackets.Length)].Key;
        // Half the calls force no hat. The other half pick from the whole table, which also holds
        // None, so no hat comes out 1/2 + 1/2 × 1/6 = 7/12 of the time.
        l.Hat = r.Next(2) == 0 ? NoneKey : Hats[r.Next(Hats.Length)].Key;
        // Two calls in three give no glasses, and the table pick adds 1/3 × 1/5, so no glasses
        // comes out 11/15 of the time.
        l.Glasses = r.Next(3) != 0 ? NoneKey : Glasses[r.Next(Glasses.Length)].Key;
        l.Neck = Chains[r.Next(Chains.Length)].Key;
        l.Pants = Pants[r.Next(Pants.Length)].Key;
        // Height falls in 0.94 to 1.08 and weight in 0.25 to 0.80, both rounded to two decimals.
        // For example, NextDouble 0.5 gives 0.94 + 0.07 = 1.01.
        l.Height = (float)Math.Round(0.94 + r.NextDouble() * 0.14, 2);
        l.Weight = (float)Math.Round(0.25 + r.NextDouble() * 0.55, 2);
        return l;
    }

    /// <summary>
    /// Strips the three separator characters used by Encode and ToShare, so a name containing them
    /// cannot shift fields. Null becomes "".
    /// </summary>
    private static string Esc(string s) => (s ?? "").Replace("~", "").Replace(";", "").Replace("|", "");
    /// <summary>
    /// Invariant culture keeps '.' as the decimal mark on every locale, and the format drops
    /// trailing zeros, e.g. 1.04f gives "1.04" and 1f gives "1".
    /// </summary>
    private static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);

    public static string Encode(GoonLook l)
    {
        if (l == null)
        {
            return "";
        }

        // Seventeen fields in fixed order, 0 to 16, which Decode reads back by position. A null
        // string field becomes an empty field.
        return Esc(l.First) + "~" + Esc(l.Last) + "~" + Esc(l.Nick) + "~" + Esc(l.Hair) + "~" +
            l.HairColor + "~" + l.Skin + "~" + Esc(l.Face) + "~" + Esc(l.Beard) + "~" + Esc(l.Top) + "~" +
            l.TopColor + "~" + Esc(l.Jacket) + "~" + Esc(l.Hat) + "~" + Esc(l.Glasses) + "~" + Esc(l.Neck) + "~" +
            Esc(l.Pants) + "~" + F(l.Height) + "~" + F(l.Weight);
    }

    /// <summary>
    /// Undoes Esc's null-to-empty, so a field that was unset before encoding is unset again after
    /// decoding.
    /// </summary>
    private static string N(string s) => string.IsNullOrEmpty(s) ? null : s;

    public static GoonLook Decode(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return null;
        }

        string[] p = s.Split('~');
        // Fewer than 17 fields rejects the whole entry; any extra fields are ignored.
        if (p.Length < 17)
        {
            return null;
        }

        // A failed parse leaves 0. A garbled index then reads as the first table entry, and a
        // garbled height reads as 0, which Resolve ignores.
        int.TryParse(p[4], out int hc);
        int.TryParse(p[5], out int skin);
        int.TryParse(p[9], out int tc);
        float.TryParse(p[15], NumberStyles.Float, CultureInfo.InvariantCulture, out float h);
        float.TryParse(p[16], NumberStyles.Float, CultureInfo.InvariantCulture, out float w);
        return new GoonLook
        {
            First = N(p[0]),
            Last = N(p[1]),
            Nick = N(p[2]),
            Hair = N(p[3]),
            HairColor = hc,
            Skin = skin,
            Face = N(p[6]),
            Beard = N(p[7]),
            Top = N(p[8]),
            TopColor = tc,
            Jacket = N(p[10]),
            Hat = N(p[11]),
            Glasses = N(p[12]),
            Neck = N(p[13]),
            Pants = N(p[14]),
            Height = h,
            Weight = w,
        };
    }

    /// <summary>All looks, ';'-joined, slot order. Host -> guest.</summary>
    public static string ToShare()
    {
        var sb = new StringBuilder();
        for (int i = 0; i < Cartel.Slots; i++)
        {
            // Every slot gets a position even when empty, so the string always has Slots - 1
            // semicolons and the guest can split by index.
            if (i > 0)
            {
                sb.Append(';');
            }

            GoonLook l = Crew.Save(i)?.Look;
            // An empty look adds an empty field, which Decode turns back into null.
            if (l != null && !l.IsEmpty)
            {
                sb.Append(Encode(l));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// The last share string adopted; repeated identical pushes are skipped by comparing against
    /// it.
    /// </summary>
    private static string _guestShare;

    /// <summary>Guest side: adopt the host's looks. Returns true if there was anything new.</summary>
    public static bool FromShare(string s)
    {
        // Null is treated like an empty share, which clears every guest look.
        s = s ?? "";
        if (s == _guestShare)
        {
            return false;
        }

        _guestShare = s;
        string[] parts = s.Split(';');
        for (int i = 0; i < Cartel.Slots; i++)
        {
            // Slots beyond the received parts are cleared, so a shorter share never leaves old
            // looks behind.
            GuestLooks[i] = i < parts.Length ? Decode(parts[i]) : null;
        }

        // Sync reads GuestLooks through LookOf, so it must run after the array is filled.
        Sync();
        return true;
    }

    /// <summary>New save: the guest slate must not carry the last host's looks into a fresh game.</summary>
    public static void ResetGuest()
    {
        // Clearing the cached string makes the next FromShare apply even if it repeats the old
        // share. Roster entries only change on the next Sync.
        _guestShare = null;
        Array.Clear(GuestLooks, 0, GuestLooks.Length);
    }
}
