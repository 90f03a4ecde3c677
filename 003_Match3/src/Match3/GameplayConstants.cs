namespace Match3
{
	/// <summary>
	/// Candy color types.
	/// IMPORTANT: Only add entries at the end, because the game server relies on positional encoding.
	/// </summary>
	public enum CandyType
	{
		/// <summary>
		/// The values are positional, so reordering or inserting entries changes what the server
		/// decodes.
		/// </summary>
		BlueCandy,
		GreenCandy,
		PurpleCandy,
		RedCandy,
		YellowCandy,
		OrangeCandy,

		/// <summary>
		/// RandomCandy is index 6, right after the six colours.
		/// </summary>
		RandomCandy,
	}

	/// <summary>
	/// Match type.
	/// IMPORTANT: Only add entries at the end, because the game server relies on positional encoding.
	/// </summary>
	public enum MatchType
	{
		Horizontal,
		Vertical,
		TShaped,
		LShaped,
		Aggregated,
		SpecialCandy
	}

	/// <summary>
	/// The complement type which is given at the end of a level.
	/// </summary>
	public enum ComplimentType
	{
		Good,
		Super,
		Healthy,
		Clinical,
		Surgical,
		Brilliant,

		/// <summary>
		/// Count equals the number of real entries, 6, as long as it stays last.
		/// </summary>
		Count
	}

	public enum ExplosionMode
	{
		Layering,
		All
	}

	public enum LimitType
	{
		Moves,
		Time
	}

	/// <summary>
	/// Special block types.
	/// IMPORTANT: Only add entries at the end, because the game server relies on positional encoding.
	/// </summary>
	public enum SpecialBlockType
	{
		Marshmallow,
		Chocolate,
		Unbreakable
	}

	/// <summary>
	/// Awarded special candy type.
	/// IMPORTANT: Only add entries at the end, because the game server relies on positional encoding.
	/// </summary>
	public enum AwardedSpecialCandyType
	{
		Striped,
		Wrapped
	}

	/// <summary>
	/// Special candy types.
	/// IMPORTANT: Only add entries at the end, because the game server relies on positional encoding.
	/// </summary>
	public enum SpecialCandyType
	{
		/// <summary>
		/// Four blocks of six, each in CandyType colour order: index = block * 6 + colour. For
		/// example, RedCandyWrapped = 2 * 6 + 3 = 15.
		/// </summary>
		BlueCandyHorizontalStriped,
		GreenCandyHorizontalStriped,
		PurpleCandyHorizontalStriped,
		RedCandyHorizontalStriped,
		YellowCandyHorizontalStriped,
		OrangeCandyHorizontalStriped,
		
		BlueCandyVerticalStriped,
		GreenCandyVerticalStriped,
		PurpleCandyVerticalStriped,
		RedCandyVerticalStriped,
		YellowCandyVerticalStriped,
		OrangeCandyVerticalStriped,

		BlueCandyWrapped,
		GreenCandyWrapped,
		PurpleCandyWrapped,
		RedCandyWrapped,
		YellowCandyWrapped,
		OrangeCandyWrapped,

		/// <summary>
		/// Colour bombs occupy 18–23; new kinds must come after OrangeColorBomb.
		/// </summary>
		BlueColorBomb,
		GreenColorBomb,
		PurpleColorBomb,
		RedColorBomb,
		YellowColorBomb,
		OrangeColorBomb
	}

	public enum TileScoreType
	{
		NormalCandy,
		SpecialCandy,
		SpecialBlock,
		Collectable
	}

	/// <summary>
	/// Coin sound switch type.
	/// IMPORTANT: Only add entries at the end, because the game server relies on positional encoding.
	/// </summary>
	public enum CoinIcon
	{
		VerySmall,
		Small,
		MediumSmall,
		MediumLarge,
		Large,
		VeryLarge
	}

	public enum StripeDirection
	{
		Horizontal,
		Vertical
	}

	public enum ElementType
	{
		/// <summary>
		/// None is 0, so an unset field reads as None.
		/// </summary>
		None,
		Honey,
		Ice,
		Syrup1,
		Syrup2,
		MonsterPart0,
		MonsterPart1,
		MonsterPart2,
	}

	public enum CollectableType
	{
		Cherry,
		Watermelon,
		UpgradeA,
		UpgradeB,
		GachaToken,
		Regular
	}

	public enum MonsterPartType
	{
		/// <summary>
		/// None is 0, the default for an unset field.
		/// </summary>
		None,
		Head,
		Leg,
		Wing,
		Tail
	}

	public enum CandyColor
	{
		Blue,
		Green,
		Purple,
		Red,
		Yellow,
		Orange,
		Null
	}

	public enum BoosterType
	{
		Lollipop,
		Bomb,
		ColorBomb,
		RowBomb,
		ColumnBomb,
		Switch,
		Direct
	}

	public static class GameplayConstants
	{
		public const float TimeBetweenRandomMatchSuggestions = 5.0f;
		
		/// <summary>
		/// Rewarded candies are created and exploded at separate intervals, the explosions twice as
		/// far apart.
		/// </summary>
		public const float TimeBetweenRewardedCandiesCreation = 0.5f;
		public const float TimeBetweenRewardedCandiesExplosion = 1.0f;

		public const float EndGamePopupDelay = 0.75f;		
	}
}
