namespace CartelRising
{
    using FybCommon;
    using MelonLoader;
    using System.Text.Json;

    using UnityEngine;
    using Il2CppScheduleOne.Cartel;
    using Il2CppScheduleOne.AvatarFramework.Customization;
    using Il2CppScheduleOne.NPCs.Behaviour;
    using Il2CppScheduleOne.NPCs;
    using Il2CppScheduleOne.NPCs.Actions;
    using Il2CppScheduleOne.NPCs.Relation;
    using Il2CppScheduleOne.NPCs.Responses;
    using Il2CppScheduleOne.NPCs.Schedules;
    using Il2CppScheduleOne.PlayerScripts;
    using Il2CppScheduleOne.UI.Dialogue;
    using Il2CppScheduleOne.DevUtilities;

    using Il2CppInterop.Runtime;
    using Il2CppInterop.Runtime.Injection;
    using Il2CppInterop.Runtime.InteropTypes;
    using Il2CppInterop.Runtime.InteropTypes.Arrays;

    using Il2CppFishNet;
    using Il2CppFishNet.Object;
    using Il2CppFishNet.Object.Synchronizing;
    using Il2CppFishNet.Managing.Object;
    using Il2CppFishNet.Serializing;
    using Il2CppFishNet.Broadcast;
    using Il2CppFishNet.Connection;

    /// <summary>What the whole mod shares.</summary>
    internal static class Core
    {
        /// <summary>The key that works a flag: it opens the cartel book.</summary>
        public const KeyCode ViewKey = KeyCode.E;
    }
}
