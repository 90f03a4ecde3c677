/*
 * Returns the english text for an id from the single persistent instance's tuning data, and builds
 * TextMeshPro sprite tags for currency.
 */
using UnityEngine;

public class Loc : PersistentSingleton<Loc> {
    #region Inspector Variables

    [SerializeField]
    private LocalizationTuning data;

    #endregion

    #region Static Methods

    public static string Get(string id) {
        return Instance.data.Get(id).english;
    }

    /// <summary>
    /// For example, key "coin" with amount 5 gives &lt;sprite name="coin"&gt;5, and a null amount
    /// gives only the tag.
    /// </summary>
    public static string GetCurrencyTextWithIcon(string key, int? amount = null) {
        string res = "<sprite name=\"" + key + "\">";
        if(amount != null) {
            res += amount.Value.ToString();
        }
        return res;
    }

    #endregion
}
