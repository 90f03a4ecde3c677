/*
 * Editor-created tuning asset that holds the off and on colors of a toggle, its backgrounds, and
 * its selected and deselected text colors.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "New OffOnToggleData", menuName = "Tuning/OffOnToggleData" )]
public class OffOnToggleData : ScriptableObject {
	public Color offColor = Color.white;
	public Color onColor = Color.green;
	public Color deselectedTextColor = Color.black;
	public Color selectedTextColor = Color.black;
	public Color onColorBg = Color.black;
	public Color offColorBg = Color.black;
}
