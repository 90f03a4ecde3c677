/*
 * Holds one in-app purchase offer: store id, coin count, discount, badge flags, coin icon.
 */
using System;

namespace Match3
{
    [Serializable]
    public class IapItem
    {
        public string storeId;
        public int numCoins;

        public int discount;
        
        public bool mostPopular;
        public bool bestValue;

        public CoinIcon coinIcon;
    }
}
