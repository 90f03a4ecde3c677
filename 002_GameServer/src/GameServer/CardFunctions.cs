/*
 * Answers questions about the player's card collection and active deck by combining per-player
 * state in GameStateData (owned cards with level and duplicates, decks, active deck index, batting
 * order) with static TuningData (card definitions, display order, upgrade tables, salary caps).
 * The struct holds only these two values and keeps nothing else, so every call reads the state as
 * it is at that moment. Most deck lookups go through ActiveDeckCards. The upgrade checks chain
 * GetCardLevel into GetCardLevelUpgradeRequirements, where a Duplicates value of -1 means no
 * further level exists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using dortelor.tech;

namespace GameServer
{
	public struct CardFunctions
	{
		private GameStateData gs; 
		private TuningData tuning;

		public CardFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}

		public static CardFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new CardFunctions( gs, tuning );
		}

		#region Deck and Card Access

		/// <summary>
		/// Walks the tuning display order and keeps the owned ids, so the result follows
		/// CardsInOrder rather than the ownership dictionary's order.
		/// </summary>
		public List<string> OwnedCardsInOrder()
		{
			var result = new List<string>();
			foreach( var cardId in tuning.cards.CardsInOrder )
				if( gs.Cards.Owned.ContainsKey( cardId ) )
					result.Add( cardId );
			return result;
		}

		public int GetSalaryCostForActiveDeck()
		{
			List< string > deck = ActiveDeckCards();
			return GetSalaryCostForDeck( deck );
		}

		public int GetSalaryCostForDeck( List< string > deck )
		{
			int cost = 0;
			foreach( string cardId in deck )
				cost += GetCardSalaryCost( cardId );
			return cost;
		}

		public int GetCardSalaryCost( string card )
		{
			return tuning.cards.Cards[ card ].SalaryCost;
		}

		/// <summary>
		/// A total exactly equal to the cap does not count as exceeded.
		/// </summary>
		public bool IsSalaryCapExceeded( int worldIndex )
		{
			int cap = GetSalaryCap( worldIndex );
			int currentCost = GetSalaryCostForActiveDeck();
			return currentCost > cap;
		}

		public IReadOnlyCollection<string> OwnedCards()
		{
			return gs.Cards.Owned.Keys;
		}

		public List<string> CardsInOrder()
		{
			return tuning.cards.CardsInOrder;
		}

		/// <summary>
		/// gs.Cards.BattingOrder holds indices into the active deck, not card ids, and each index
		/// is mapped to the id in that slot. Example: deck [A, B, C] with order [2, 0] gives [C,
		/// A].
		/// </summary>
		public List<string> BattingOrder()
		{
			List< string > deck = ActiveDeckCards();
			List< string > result = new List< string >();

			for( int i = 0; i < gs.Cards.BattingOrder.Count; i++ )
			{
				result.Add( deck[ gs.Cards.BattingOrder[i] ] );
			}

			return result;
		}

		/// <summary>
		/// The deck list is indexed by the numeric value of CardFieldPosition, so deck slots must
		/// line up with the enum values.
		/// </summary>
		public string GetActiveCardByPosition( CardFieldPosition position )
		{
			List< string > deck = ActiveDeckCards();
			return deck[ (int)position ];
		}

		public List<string> ActiveDeckCards()
		{
			return gs.Cards.Decks[ gs.Cards.ActiveDeck ];
		}

		public List<string> OwnedCardsNotInDeck()
		{
			List<string> result = new List<string>();
			foreach( var selectedCardId in OwnedCards() )
				if( !IsInActiveDeck( selectedCardId ) )
					result.Add( selectedCardId );
			return result;
		}

		/// <summary>
		/// Unlike OwnedCardsNotInDeck, this covers every card in tuning order, whether owned or
		/// not.
		/// </summary>
		public List<string> CardsNotInActiveDeck()
		{
			List<string> result = new List<string>();
			foreach( string cardId in CardsInOrder() )
				if( !IsInActiveDeck( cardId ) )
					result.Add( cardId );
			return result;
		}

		public bool IsInActiveDeck( string selectedCardId )
		{
			return ActiveDeckCards().Contains( selectedCardId );
		}

		/// <summary>
		/// An owned card is never locked; for a card that is not owned, TrophyFunctions decides.
		/// </summary>
		public bool IsCardLocked( string cardId )
		{
			bool result = !IsCardFound( cardId ); 
			
			if(result)
			{
				result =  TrophyFunctions.Create(gs, tuning).IsCardLocked(cardId);
			}
			
			return result;
		}

		public bool IsCardFound( string cardId )
		{
			return gs.Cards.Owned.ContainsKey( cardId );
		}

		public int GetCardDuplicateCount( string cardId )
		{
			if( gs.Cards.Owned.ContainsKey( cardId ) )
			{
				return gs.Cards.Owned[ cardId ].Duplicates;
			}
			return 0; 	
		}

		public CardFieldPosition GetCardFieldPosition( string cardId )
		{
			return (CardFieldPosition)tuning.cards.Cards[ cardId ].Position;
		}

		public int GetCardDivision( string cardId )
		{
			return tuning.cards.Cards[ cardId ].Division;
		}

		public int GetCardRarity( string cardId )
		{
			return tuning.cards.Cards[ cardId ].Rarity;
		}

		/// <summary>
		/// Cards that are not owned report level 1, so upgrade lookups for them use that level's
		/// entry.
		/// </summary>
		public int GetCardLevel( string cardId )
		{
			if( gs.Cards.Owned.ContainsKey( cardId ) )
			{
				return gs.Cards.Owned[ cardId ].Level;
			}
			return 1;
		}

		/// <summary>
		/// UpgradeRequirements is indexed first by rarity and then by current level, so entry L
		/// holds the cost of leaving level L. A level at or past the table length gets a sentinel
		/// with an empty price and Duplicates = -1. Example: five entries for a rarity give real
		/// requirements for levels 0 to 4 and the sentinel from level 5 on.
		/// </summary>
		public CardsTuningData.LevelUpgradeRequirements GetCardLevelUpgradeRequirements( string cardId, int level )
		{
			if( level < tuning.cards.UpgradeRequirements[ GetCardRarity( cardId ) ].Count )
			{
				return tuning.cards.UpgradeRequirements[ GetCardRarity( cardId ) ][ level ];
			}
			return new CardsTuningData.LevelUpgradeRequirements
			{
				Price = new CurrencyDict(),
				Duplicates = -1
			};
		}

		public CardsTuningData.LevelUpgradeRequirements GetCardLevelUpgradeRequirements( string cardId )
		{
			return GetCardLevelUpgradeRequirements( cardId, GetCardLevel( cardId ) );
		}

		/// <summary>
		/// Pairs the duplicates owned with the duplicates needed for the next level; required is -1
		/// when no next level exists.
		/// </summary>
		public struct CardLevelProgress
		{
			public int duplicates;
			public int required;
		}

		public CardLevelProgress GetCardLevelProgress( string cardId )
		{
			CardLevelProgress result; 
			result.duplicates = GetCardDuplicateCount( cardId ); 
			CardsTuningData.LevelUpgradeRequirements req = GetCardLevelUpgradeRequirements( cardId );
			result.required = req.Duplicates;
			return result;
		}

		/// <summary>
		/// Uses the same bound as the requirements lookup, so a card counts as max level exactly
		/// when that lookup would return the -1 sentinel.
		/// </summary>
		public bool IsCardAtMaxLevel( string cardId )
		{
			return GetCardLevel( cardId ) >= tuning.cards.UpgradeRequirements[ GetCardRarity( cardId ) ].Count;
		}

		/// <summary>
		/// Each of these three wrappers runs the full CanAffordUpgrade check and keeps only the
		/// part it needs.
		/// </summary>
		public bool CanAffordCurrencyForUpgrade( string cardId )
		{
			bool currency, cards;
			CanAffordUpgrade( cardId, out currency, out cards );
			return currency;
		}

		public bool CanAffordCardsForUpgrade( string cardId )
		{
			bool currency, cards;
			CanAffordUpgrade( cardId, out currency, out cards );
			return cards;
		}

		public bool CanAffordUpgrade( string cardId )
		{
			bool currency, cards;
			CanAffordUpgrade( cardId, out currency, out cards );
			return currency && cards;
		}		

		/// <summary>
		/// Both outputs are false when the card is not owned or the requirement is the -1 sentinel.
		/// Otherwise currency tells whether the balance covers the price, and duplicateCards tells
		/// whether the owned duplicates reach the requirement; for example, 3 needed with 3 owned
		/// passes.
		/// </summary>
		public void CanAffordUpgrade( string cardId, out bool currency, out bool duplicateCards )
		{
			CardsStateData.Card card;		
			if( !gs.Cards.Owned.TryGetValue( cardId, out card ) )
			{
				currency = false;
				duplicateCards = false;
				return;
			}
			
			CardsTuningData.CardDef cardDef = tuning.cards.Cards[ cardId ];
			CardsTuningData.LevelUpgradeRequirements levelReq = GetCardLevelUpgradeRequirements( cardId );
			if( levelReq.Duplicates != -1 )
			{
				currency = gs.Currency.balance.SufficientFunds( levelReq.Price );
				duplicateCards = levelReq.Duplicates <= card.Duplicates; 
				return;
			}
			currency = false;
			duplicateCards = false;	
		}

		#endregion

		/// <summary>
		/// The filter is cumulative: a card qualifies when it is enabled and its division is at or
		/// below the given one, so a higher division includes every lower one.
		/// </summary>
		public List<string> GenerateCardsAvailableAtDivision( int division )
		{
			List< string > result = new List< string >();
			foreach( string cardId in tuning.cards.CardsInOrder )
			{
				CardsTuningData.CardDef def = tuning.cards.Cards[ cardId ];
				if( def.Enabled && def.Division <= division )
					result.Add( cardId );
			}
			return result;
		}

		/// <summary>
		/// Keys card definitions by id; as with any KeyedCollection, adding a second item with an
		/// existing id throws.
		/// </summary>
		public class CardDefById : System.Collections.ObjectModel.KeyedCollection< string, CardDefContainer >
		{
			protected override string GetKeyForItem( CardDefContainer item )
			{
         		return item.id;
     		}
		}
		
		public struct CardDefContainer
		{
			public string id;
			public CardsTuningData.CardDef card;
		}

		/// <summary>
		/// Applies the same filter as GenerateCardsAvailableAtDivision but groups cards by field
		/// position, keeping tuning order within each group.
		/// </summary>
		public hhDictionary<CardFieldPosition, List<string>> GenerateCardsAvailableAtDivisionByPosition( int division )
		{
			hhDictionary<CardFieldPosition, List< string >> result = new hhDictionary<CardFieldPosition, List< string >>();
			foreach( string cardId in tuning.cards.CardsInOrder )
			{
				CardsTuningData.CardDef def = tuning.cards.Cards[ cardId ];
				if( def.Enabled && def.Division <= division )
					result.getOrCreate( (CardFieldPosition)def.Position ).Add( cardId ); 
			}
			return result;
		}
		
		#region Deck Functions

		
		/// <summary>
		/// Averages the active-deck levels using Math.Round, which rounds halves to even: levels 2
		/// and 3 average 2.5 and return 2, while 3 and 4 average 3.5 and return 4.
		/// </summary>
		internal int GetDeckAverageLevel()
		{
			int deckLevel = 0;
			List< string > cards = ActiveDeckCards();
			
			foreach( var card in cards )
			{
				deckLevel += GetCardLevel( card );
			}
			
			return (int)System.Math.Round( deckLevel / (float)cards.Count );
		}

		/// <summary>
		/// Returns true only when every loadout id is in the active deck; an empty loadout returns
		/// true.
		/// </summary>
		internal bool HasCardsInActiveDeck( string[] userLoadout )
		{
			List< string > cards = ActiveDeckCards();
			for( int i = 0; i < userLoadout.Length; i++ )
			{
				if( !cards.Contains( userLoadout[ i ] ) )
				{
					return false;
				}
			}
			return true;
		}
		
		//Given a division index, creates a load-out where CardDefs with
		//the matching index are chosen
		public List< string > BuildCardUnlockListForDivision( int divisionIndex )
		{
			// Disabled cards are skipped and the division must match exactly, unlike the
			// cumulative <= test in GenerateCardsAvailableAtDivision.
			CardsTuningData cardData = tuning.cards; 
			List< string > retVal = new List< string >();
			for( int cardIndex = 0; cardIndex < cardData.CardsInOrder.Count; cardIndex++ )
			{
				string cardName = cardData.CardsInOrder[ cardIndex ];
				if( cardData.Cards[ cardName ].Division == divisionIndex && cardData.Cards[ cardName ].Enabled )
					retVal.Add( cardName );
			}
			return retVal;
		}

		/// <summary>
		/// Worlds past the end of the table use the last cap: with three entries, world index 7
		/// reads entry 2.
		/// </summary>
		public int GetSalaryCap( int worldIndex )
		{
			// Clamp to the maximum world index we know about.
			worldIndex = System.Math.Min( worldIndex, tuning.rank.SalaryCap.Count-1 );
			return tuning.rank.SalaryCap[ worldIndex ];
		}
		#endregion
	}
}
