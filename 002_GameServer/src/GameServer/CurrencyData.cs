/*
 * Keeps a player's currency balance and reports each change. SetBalance, AddToBalance and
 * SubtractFromBalance each copy the balance before changing it. When asked, they raise the static
 * onCurrencyBalanceChanged event with the before and after balances and a per-currency delta, then
 * call an optional one-shot callback with before and after. The event is static, so a subscriber
 * hears changes from every CurrencyData instance.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;
using UnityEngine;

namespace GameServer
{
    public class CurrencyData
    {
        public CurrencyDict balance { get; set; }

        public CurrencyData()
        {
            balance = new CurrencyDict();
        }

        public static event Action<string, CurrencyDict, CurrencyDict, CurrencyDict> onCurrencyBalanceChanged;

        internal void SetBalance(string teamid, CurrencyDict balance, bool fireChangedEvent, Action<string, CurrencyDict, CurrencyDict> onCurrencyBalanceChangedOneShot)
        {
            var beforeBalance = new CurrencyDict(this.balance);

            // re-create currency dict, since it's being set directly
            this.balance = new CurrencyDict(balance);
            if (fireChangedEvent) { CurrencyBalanceChanged(teamid, beforeBalance, this.balance); }

            if (onCurrencyBalanceChangedOneShot != null) { onCurrencyBalanceChangedOneShot(teamid, beforeBalance, this.balance); }
        }

        internal void Create(CommandContext context)
        {
            // The starting balance is the start currency from tuning plus Energy at the energy
            // tuning's initial count; Create throws if the start currency already names Energy,
            // and it raises no event.
            var tuningBalance = new CurrencyDict(context.tuning.userConfig.StartCurrency);

            if (tuningBalance.ContainsKey(CurrencyType.Energy.ToString()))
            {
                throw new InvalidCommandException($"{CurrencyType.Energy.ToString()} already defined!");
            }
            tuningBalance.Add(CurrencyType.Energy.ToString(), context.tuning.energy.InitialCount);

            SetBalance("", tuningBalance, false, null);
        }

        internal void AddToBalance(string teamid, CurrencyDict currencyChange, bool fireChangedEvent = true, Action<string, CurrencyDict, CurrencyDict> onCurrencyBalanceChangedOneShot = null)
        {
            if (currencyChange == null) { return; }

            // The copy is needed because AddCurrency changes balance in place; without it, before
            // and after would be the same object and the delta would always be empty.
            var beforeBalance = new CurrencyDict(balance);
            balance.AddCurrency(currencyChange);
            if (fireChangedEvent) { CurrencyBalanceChanged(teamid, beforeBalance, balance); }

            if (onCurrencyBalanceChangedOneShot != null) { onCurrencyBalanceChangedOneShot(teamid, beforeBalance, balance); }
        }

        internal void SubtractFromBalance(string teamid, CurrencyDict currencyChange, bool fireChangedEvent = true, Action<string, CurrencyDict, CurrencyDict> onCurrencyBalanceChangedOneShot = null)
        {
            var beforeBalance = new CurrencyDict(balance);
            balance.SubtractCurrency(currencyChange);
            if (fireChangedEvent) { CurrencyBalanceChanged(teamid, beforeBalance, balance); }

            if (onCurrencyBalanceChangedOneShot != null) { onCurrencyBalanceChangedOneShot(teamid, beforeBalance, balance); }
        }

        private void CurrencyBalanceChanged(string teamid, CurrencyDict previousBalance, CurrencyDict newBalance)
        {
            var delta = new CurrencyDict();
            // The delta covers only keys in the current balance, reading a missing previous value
            // as 0 and dropping zero differences; for example, Gold going from 100 to 150 gives a
            // delta of Gold 50, and an unchanged key is left out.
            foreach (KeyValuePair<string, int> kvp in balance)
            {
                int diff = kvp.Value - previousBalance.get(kvp.Key, 0);
                if (diff != 0)
                {
                    delta[kvp.Key] = diff;
                }
            }

            if (onCurrencyBalanceChanged != null)
            {
                onCurrencyBalanceChanged(teamid, previousBalance, newBalance, delta);
            }
        }
    }
}
