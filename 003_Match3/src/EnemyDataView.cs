/*
 * Holds a tooltip toggle method whose body does nothing.
 */
using UnityEngine;

internal class EnemyDataView 
{
    public void SetDisableTooltips(bool disable)
    {
    }
}
