using UnityEngine;

namespace Match3
{
    /// <summary>
    /// The coin count lives in PlayerPrefs ("num_coins"), as LivesSystem keeps the lives.
    /// </summary>
    public class CoinsSystem : MonoBehaviour
    {
        /// <summary>
        /// Takes amount off the stored coins; the count never goes below zero.
        /// </summary>
        public void SpendCoins(int amount)
        {
            int numCoins = PlayerPrefs.GetInt("num_coins") - amount;
            if (numCoins < 0)
            {
                numCoins = 0;
            }

            PlayerPrefs.SetInt("num_coins", numCoins);
        }
    }
}
