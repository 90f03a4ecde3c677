/// <summary>
/// A card's rarity; its value indexes the cards' UpgradeRequirements in the server tuning and the
/// rarity visuals.
/// </summary>
public enum CardRarities
{
	Beginner,
	Common,
	Rare,
	Epic
}
