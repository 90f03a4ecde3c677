/*
 * Holds integer balances keyed by currency name. SufficientFunds checks a cost against them, and
 * AddCurrency and SubtractCurrency apply each entry of another CurrencyDict through
 * ChangeCurrency, which first creates a missing key at zero.
 */
using dortelor.tech;

public class CurrencyDict : hhSortedDictionary<string, int>
{
    public CurrencyDict(){}

    public CurrencyDict(string currencyKey, int amount)
    {
        Add (currencyKey, amount);
    }

    public CurrencyDict(CurrencyDict source) : base(source){}

    public bool SufficientFunds(CurrencyDict cost)
    {
        foreach (var kvp in cost.Keys)
        {
            // The cost passes only if every key it lists is covered, so an empty cost returns
            // true.
            if (this.get(kvp, 0) < cost[kvp]) return false;
        }
        return true;
    } 

    public bool SufficientFunds(string currencyKey, int amt)
    {
        return this.get (currencyKey, 0) >= amt;
    }
    
    public void AddCurrency(CurrencyDict currencyChange)
    {
        foreach (var currencyCollectedKey in currencyChange.Keys)
        {
            ChangeCurrency(currencyCollectedKey, currencyChange[currencyCollectedKey]);
        }
    }
    
    public void SubtractCurrency(CurrencyDict currencyChange)
    {
        foreach (var currencyCollectedKey in currencyChange.Keys)
        {
            // Negating each amount reuses ChangeCurrency, so subtracting 5 of a key not yet held
            // leaves that key at -5.
            ChangeCurrency(currencyCollectedKey, -currencyChange[currencyCollectedKey]);
        }
    }
    
    public void ChangeCurrency(string CurrencyKey, int CurrencyDelta)
    {
        if (!ContainsKey (CurrencyKey)) Add (CurrencyKey, 0);
        this[CurrencyKey] += CurrencyDelta;
    }
}
