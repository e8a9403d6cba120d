/*
 * Defines a hireable goon as plain data and builds the fixed roster. The static constructor
 * creates the authored recruits in All. It then moves each one's Extra accessory into Neck or
 * Glasses based on its path, and stores a clone of each recruit in Defaults. All is the live copy
 * that look resolution overwrites through CopyLook from Defaults, so Defaults keeps the authored
 * appearance for every later resolve.
 */
using System;
using UnityEngine;

namespace CartelRising;

/// <summary>A goon you can hire. Appearance is plain data.</summary>
sealed class Recruit
{
    /// <summary>
    /// CopyLook does not touch Id, so it stays fixed while names and looks change.
    /// </summary>
    public string Id;
    public string First;
    public string Last;
    public string Nick;
    /// <summary>
    /// CopyLook never copies Bio, Female or the stats below, so a saved look cannot change them.
    /// </summary>
    public string Bio;
    public bool Female;

    /// <summary>
    /// Skin uses byte channels and HairColor uses float channels, matching the skin and hair
    /// tables. The HairColor default equals the Black entry of the hair colour table.
    /// </summary>
    public Color32 Skin;
    public Color HairColor = new Color(0.07f, 0.06f, 0.05f);
    /// <summary>
    /// Item slots hold avatar asset paths, not option keys, and null means the item is absent.
    /// </summary>
    public string Hair;
    public string Top;
    /// <summary>
    /// The default gives cargo pants to any recruit without authored pants; no authored recruit
    /// sets Pants.
    /// </summary>
    public string Pants = "Avatar/Layers/Bottom/CargoPants";
    public string Jacket;
    public string Hat;
    public string Face;
    public string Glasses;   // eyewear slot
    public string Neck;      // chain slot
    public string Beard;     // facial hair
    public Color? TopColor;  // tint over the top's own colour; null = shirt default
    /// <summary>
    /// Height 1 and weight 0.5 apply when a recruit sets neither. Saved looks clamp height into
    /// 0.9..1.1 and weight into 0..1.
    /// </summary>
    public float Height = 1f;
    public float Weight = 0.5f;

    /// <summary>
    /// Hiring and upkeep figures, which Clone copies along with everything else.
    /// </summary>
    public int Price;
    public int Wage;
    public int Level;
    public int Health;

    /// <summary>
    /// Display puts the quoted nickname between the names, e.g. First "A", Nick "B", Last "C" gives
    /// A "B" C. Short drops the surname.
    /// </summary>
    public string Display => $"{First} \"{Nick}\" {Last}";
    public string Short => $"{First} \"{Nick}\"";
    /// <summary>
    /// MemberwiseClone is shallow, but every field is a string, a value type or a nullable colour.
    /// The clone therefore shares nothing mutable with its source.
    /// </summary>
    public Recruit Clone() => (Recruit)MemberwiseClone();

    /// <summary>Copy every look field, names included.</summary>
    public void CopyLook(Recruit d)
    {
        // Names are copied too, so Resolve starts each goon from its authored names before a saved
        // look overrides them.
        First = d.First;
        Last = d.Last;
        Nick = d.Nick;
        Skin = d.Skin;
        Hair = d.Hair;
        HairColor = d.HairColor;
        Top = d.Top;
        TopColor = d.TopColor;
        Jacket = d.Jacket;
        Hat = d.Hat;
        Face = d.Face;
        Beard = d.Beard;
        // Extra is copied as well; after the roster constructor runs it is null on every default.
        Extra = d.Extra;
        Glasses = d.Glasses;
        Neck = d.Neck;
        Pants = d.Pants;
        Height = d.Height;
        Weight = d.Weight;
    }

    /// <summary>Authored accessory; the roster moves it into Neck or Glasses.</summary>
    public string Extra;
}

/// <summary>The goons for sale.</summary>
static class Roster
{
    /// <summary>
    /// Live recruits, rewritten in place by look resolution. Their indices line up with Defaults
    /// and with goon slots.
    /// </summary>
    public static readonly Recruit[] All;
    /// <summary>Authored looks, before any saved look is laid on top.</summary>
    public static readonly Recruit[] Defaults;
    /// <summary>
    /// Runs once before either array is first used, so Defaults is filled whenever All is.
    /// </summary>
    static Roster()
    {
        // Recruits are listed in slot order; index i here is the slot i that the looks code reads
        // and writes.
        All = new Recruit[]
        {
            new Recruit
            {
                // Each entry leaves Glasses, Neck and Beard unset. An optional accessory is given
                // through Extra and sorted below.
                Id = "cr_goon_0",
                First = "Andre",
                Last = "Moreno",
                Nick = "Ghost",
                Skin = new Color32(150, 108, 78, 255),
                Hair = "Avatar/Hair/closebuzzcut/CloseBuzzCut",
                Top = "Avatar/Layers/Top/RolledButtonUp",
                Jacket = "Avatar/Accessories/Chest/Blazer/Blazer",
                Hat = null,
                Face = "Avatar/Layers/Face/Face_SmugPout",
                Extra = "Avatar/Accessories/Neck/GoldChain/GoldChain",
                Height = 1.04f,
                Weight = 0.55f,
                Price = 3200,
                Wage = 300,
                Level = 3,
                Health = 170,
                Bio = "Your right hand. Calm, careful, never raises his voice. Runs hits like a clock.",
            },
            new Recruit
            {
                Id = "cr_goon_1",
                First = "Tasha",
                Last = "Kane",
                Nick = "Switch",
                Female = true,
                Skin = new Color32(110, 76, 55, 255),
                Hair = "Avatar/Hair/fringeponytail/FringePonyTail",
                Top = "Avatar/Layers/Top/V-Neck",
                Jacket = "Avatar/Accessories/Chest/CollarJacket/CollarJacket",
                Hat = null,
                Face = "Avatar/Layers/Face/Face_SlightFrown",
                Extra = "Avatar/Accessories/Head/Oakleys/Oakleys",
                Height = 0.98f,
                Weight = 0.35f,
                Price = 2600,
                Wage = 250,
                Level = 2,
                Health = 140,
                Bio = "The best shot in town and she knows it. Quick, cold, a little cocky.",
            },
            new Recruit
            {
                Id = "cr_goon_2",
                First = "Boris",
                Last = "Volkov",
                Nick = "Tank",
                Skin = new Color32(225, 190, 160, 255),
                Hair = "Avatar/Hair/balding/Balding",
                Top = "Avatar/Layers/Top/T-Shirt",
                Jacket = "Avatar/Accessories/Chest/OpenVest/OpenVest",
                Hat = "Avatar/Accessories/Head/FlatCap/FlatCap",
                Face = "Avatar/Layers/Face/Face_Agitated",
                Height = 1.10f,
                Weight = 0.95f,
                Price = 2400,
                Wage = 220,
                Level = 2,
                Health = 230,
                Bio = "Huge, slow, very hard to put down. Says little. Loves his mother's cooking.",
            },
            new Recruit
            {
                Id = "cr_goon_3",
                First = "Felix",
                Last = "Ortega",
                Nick = "Fuse",
                Skin = new Color32(185, 140, 105, 255),
                Hair = "Avatar/Hair/mohawk/Mohawk",
                Top = "Avatar/Layers/Top/T-Shirt",
                Jacket = null,
                Hat = null,
                Face = "Avatar/Layers/Face/Face_Agitated",
                Height = 0.97f,
                Weight = 0.40f,
                Price = 1600,
                Wage = 160,
                Level = 1,
                Health = 120,
                Bio = "Short temper, shorter fuse. First in, loudest, always wants to hit the Benzies tonight.",
            },
            new Recruit
            {
                Id = "cr_goon_4",
                First = "Nadia",
                Last = "Simmons",
                Nick = "Blade",
                Female = true,
                Skin = new Color32(205, 165, 135, 255),
                Hair = "Avatar/Hair/bun/Bun",
                Top = "Avatar/Layers/Top/Tucked T-Shirt",
                Jacket = "Avatar/Accessories/Chest/CollarJacket/CollarJacket",
                Hat = "Avatar/Accessories/Head/Beanie/Beanie",
                Face = "Avatar/Layers/Face/Face_Neutral",
                Height = 0.96f,
                Weight = 0.30f,
                Price = 1800,
                Wage = 180,
                Level = 1,
                Health = 130,
                Bio = "Quiet, patient, sees everything. Good with a knife, better at keeping secrets.",
            },
            new Recruit
            {
                Id = "cr_goon_5",
                First = "Jerome",
                Last = "Watts",
                Nick = "Deuce",
                Skin = new Color32(95, 66, 48, 255),
                Hair = "Avatar/Hair/afro/Afro",
                Top = "Avatar/Layers/Top/T-Shirt",
                Jacket = null,
                Hat = "Avatar/Accessories/Head/Cap/Cap",
                Face = "Avatar/Layers/Face/Face_SlightSmile",
                Height = 0.95f,
                Weight = 0.35f,
                Price = 900,
                Wage = 100,
                Level = 0,
                Health = 110,
                Bio = "A kid off the block who wants in. Cheap, eager, talks a lot, learns fast.",
            },
            new Recruit
            {
                Id = "cr_goon_6",
                First = "Carlos",
                Last = "Vega",
                Nick = "Smiles",
                Skin = new Color32(160, 115, 85, 255),
                Hair = "Avatar/Hair/tony/Tony",
                Top = "Avatar/Layers/Top/Buttonup",
                Jacket = null,
                Hat = null,
                Face = "Avatar/Layers/Face/Face_Smile",
                Extra = "Avatar/Accessories/Head/LegendSunglasses/LegendSunglasses",
                Height = 1.00f,
                Weight = 0.55f,
                Price = 1200,
                Wage = 120,
                Level = 0,
                Health = 120,
                Bio = "Always grinning, even in a fight. A charmer who can talk anyone into paying up.",
            },
            new Recruit
            {
                Id = "cr_goon_7",
                First = "Benny",
                Last = "Lowe",
                Nick = "Two Times",
                Skin = new Color32(200, 158, 122, 255),
                Hair = "Avatar/Hair/receding/Receding",
                Top = "Avatar/Layers/Top/FlannelButtonUp",
                Jacket = "Avatar/Accessories/Chest/OpenVest/OpenVest",
                Hat = "Avatar/Accessories/Head/PorkpieHat/PorkpieHat",
                Face = "Avatar/Layers/Face/Face_NeutralPout",
                Height = 0.99f,
                Weight = 0.65f,
                Price = 2000,
                Wage = 200,
                Level = 2,
                Health = 150,
                Bio = "An old hand who has seen three cartels come and go. Says everything twice.",
            },
        };

        // Defaults is sized from All, so adding a recruit needs no other change here.
        Defaults = new Recruit[All.Length];
        for (int i = 0; i < All.Length; i++)
        {
            Recruit d = All[i];
            // Recruits without Extra keep their Neck and Glasses as authored.
            if (!string.IsNullOrEmpty(d.Extra))
            {
                // Any path containing "/Neck/" goes to the chain slot and everything else to
                // eyewear. For example, the gold chain path lands in Neck and the Oakleys path in
                // Glasses.
                if (d.Extra.Contains("/Neck/"))
                {
                    d.Neck = d.Extra;
                }
                else
                {
                    d.Glasses = d.Extra;
                }

                // Clearing Extra after the move leaves the accessory in exactly one field.
                d.Extra = null;
            }

            // Cloning after the move means Defaults holds the sorted accessory. The clone is a
            // separate object, so later writes to All[i] leave Defaults[i] intact.
            Defaults[i] = d.Clone();
        }
    }
}
