using UnityEngine;

namespace Match3
{
    /// <summary>
    /// The board's UI pools: the currency popups shown for collected and bonus currency.
    /// </summary>
    public class UIPool : MonoBehaviour
    {
        public ObjectPool currency;
    }
}
