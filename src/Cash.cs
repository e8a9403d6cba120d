using System;
using S1API.Money;
using UnityEngine;

namespace CartelRising
{
    /// <summary>
    /// The money side of it. The player's cash is in their pockets and their bank (S1API reads both);
    /// everything the cartel buys is paid that way, and what it makes goes back that way too.
    /// </summary>
    internal static class Cash
    {
        /// <summary>What the player has in their pockets.</summary>
        public static float OnHand
        {
            // A failed read counts as 0, so Spend refuses the payment rather than throwing.
            get { try { return Money.GetCashBalance(); } catch { return 0f; } }
        }

        /// <summary>What the player has in the bank.</summary>
        public static float Bank
        {
            get { try { return Money.GetOnlineBalance(); } catch { return 0f; } }
        }

        public static float Total => OnHand + Bank;

        /// <summary>
        /// Pay from pockets first, the bank second.
        /// </summary>
        public static bool Spend(float amount, string what)
        {
            if (amount <= 0f) return true;
            // Allows a cent for float rounding: a total of 99.995 can still pay 100.
            if (Total + 0.01f < amount) return false;
            // Pockets pay as much as they hold; only the rest goes to the bank.
            var fromPockets = Mathf.Min(OnHand, amount);
            var paid = 0f;
            try
            {
                if (fromPockets > 0f) { Money.ChangeCashBalance(-fromPockets); paid = fromPockets; }
                var online = amount - fromPockets;
                // A remainder under a cent is not charged to the bank.
                if (online > 0.01f) Money.CreateOnlineTransaction(what, -online, 1f, "Cartel Rising");
                return true;
            }
            catch (Exception e)
            {
                CartelCore.Log.Warning("Couldn't pay for " + what + ": " + e.Message);
                // What the pockets already paid goes back.
                if (paid > 0f) Money.ChangeCashBalance(paid);
                return false;
            }
        }

        /// <summary>Straight into the pockets; into the bank if that fails.</summary>
        public static void GiveCash(float amount)
        {
            if (amount <= 0f) return;
            // If the pocket change throws, the amount goes to the bank instead, and any second
            // failure is dropped.
            try { Money.ChangeCashBalance(amount); }
            catch { try { Money.CreateOnlineTransaction("Cartel", amount, 1f, "Cartel Rising"); } catch { } }
        }

        /// <summary>Into the bank under the given label; into the pockets if that fails.</summary>
        public static void ToBank(string label, float amount)
        {
            if (amount <= 0f) return;
            // If the bank write throws, the amount goes to the pockets, which can in turn fall
            // back to the bank.
            try { Money.CreateOnlineTransaction(label, amount, 1f, "Cartel Rising"); }
            catch { GiveCash(amount); }
        }
    }
}
