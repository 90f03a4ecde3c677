/*
 * Answers questions about owned doctors, their levels, duplicates, colours and the active deck by
 * combining doctor state in GameStateData with definitions and upgrade tables in TuningData; no
 * method here writes to state. Upgrade checks chain GetDoctorLevel into
 * GetDoctorLevelUpgradeRequirements, where Duplicates = -1 means no further level.
 * CanAffordUpgrade can instead price an upgrade as one DoctorUpgradeToken. It also reports which
 * owned doctors are marked new, and can filter them by colour.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public struct DoctorFunctions
	{
		private GameStateData gs; 
		private TuningData tuning;
		
		public DoctorFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}

		public static DoctorFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new DoctorFunctions( gs, tuning );
		}

		#region Deck and Doctor Access
		public IReadOnlyCollection<string> OwnedDoctors()
		{
			return gs.Doctors.Owned.Keys;
		}

		/// <summary>
		/// Multiplies base healing power by the multiplier for the doctor's level and truncates:
		/// base 10 at a level with multiplier 1.25 gives 12. The doctor must be owned, because its
		/// level is read straight from owned state.
		/// </summary>
		public int GetHealingPower( string doctorId )
		{
			int basePower = tuning.doctors.Doctors[ doctorId ].BaseHealingPower;
			int level = gs.Doctors.Owned[ doctorId ].DoctorLevel;
			float mult = tuning.doctors.HealingPowerMultipliers[ level ];
			return (int)( basePower * mult );
		}

		/// <summary>
		/// The active deck is a dictionary whose values are placed in a new list, so order follows
		/// the dictionary's enumeration and each call builds a fresh list.
		/// </summary>
		public List< string > ActiveDeckDoctors()
		{
			return new List< string >( gs.Doctors.Decks[ gs.Doctors.ActiveDeck ].Values );
		}

		public List<string> OwnedDoctorsNotInDeck()
		{
			List<string> result = new List<string>();
			foreach( var selectedDoctorId in OwnedDoctors() )
				if( !IsInActiveDeck( selectedDoctorId ) )
					result.Add( selectedDoctorId );
			return result;
		}

		/// <summary>
		/// Each call rebuilds the active-deck list, so OwnedDoctorsNotInDeck rebuilds it once per
		/// owned doctor.
		/// </summary>
		public bool IsInActiveDeck( string selectedDoctorId )
		{
			return ActiveDeckDoctors().Contains( selectedDoctorId );
		}
		
		/// <summary>
		/// Unlike cards, there is no trophy check: a doctor is locked exactly when it is not owned.
		/// </summary>
		public bool IsDoctorLocked( string doctorId )
		{
			return !IsDoctorFound( doctorId ); 
		}

		public bool IsDoctorFound( string doctorId )
		{
			return gs.Doctors.Owned.ContainsKey( doctorId );
		}

		public int GetDoctorDuplicateCount( string doctorId )
		{
			if( gs.Doctors.Owned.ContainsKey( doctorId ) )
			{
				return gs.Doctors.Owned[ doctorId ].Duplicates;
			}
			return 0; 	
		}

		public Match3.CandyColor GetDoctorColor( string doctorId )
		{
			return tuning.doctors.Doctors[ doctorId ].Color;
		}

		public int GetDoctorRarity( string doctorId )
		{
			return (int)( tuning.doctors.Doctors[ doctorId ].Rarity );
		}

		/// <summary>
		/// Doctors that are not owned report level 1.
		/// </summary>
		public int GetDoctorLevel( string doctorId )
		{
			if( gs.Doctors.Owned.ContainsKey( doctorId ) )
			{
				return gs.Doctors.Owned[ doctorId ].DoctorLevel;
			}
			return 1; 	
		}

		public List<string> GetAllOwnedDoctorsOfType( Match3.CandyColor type )
		{
			List< string > result = new List<string>(); 
			foreach( string doctorId in OwnedDoctors() ) 
			{
				if( tuning.doctors.Doctors[ doctorId ].Color == type )
				{
					result.Add( doctorId ); 
				}
			}
			return result; 
		}

		/// <summary>
		/// Scans every tuned doctor, owned or not, unlike GetAllOwnedDoctorsOfType.
		/// </summary>
		public List<string> GetAllDoctorsOfType( Match3.CandyColor type )
		{
			List< string > result = new List<string>(); 
			foreach( var pair in tuning.doctors.Doctors )
			{
				if( pair.Value.Color == type )
				{
					result.Add( pair.Key ); 
				}
			}
			return result; 
		}

		/// <summary>
		/// Indexed by rarity and then by current level; past the end of the table, a sentinel with
		/// an empty price and Duplicates = -1 is returned.
		/// </summary>
		public DoctorsTuningData.LevelUpgradeRequirements GetDoctorLevelUpgradeRequirements( string doctorId, int level )
		{
			if( level < tuning.doctors.UpgradeRequirements[GetDoctorRarity( doctorId ) ].Count )
			{
				return tuning.doctors.UpgradeRequirements[GetDoctorRarity(doctorId)][level];
			}
			return new DoctorsTuningData.LevelUpgradeRequirements
			{
				Price = new CurrencyDict(),
				Duplicates = -1
			};
		}

		public DoctorsTuningData.LevelUpgradeRequirements GetDoctorLevelUpgradeRequirements( string doctorId )
		{
			return GetDoctorLevelUpgradeRequirements( doctorId, GetDoctorLevel( doctorId ) );
		}

		public struct DoctorLevelProgress
		{
			public int duplicates;
			public int required;
		}
		
        public DoctorLevelProgress GetDoctorLevelProgress( string doctorId )
		{
			DoctorLevelProgress result; 
			result.duplicates = GetDoctorDuplicateCount( doctorId ); 
			DoctorsTuningData.LevelUpgradeRequirements req = GetDoctorLevelUpgradeRequirements( doctorId );
			result.required = req.Duplicates;
			return result;
		}


		/// <summary>
		/// Max level is one below the table length: with five entries for a rarity, levels 4 and
		/// above count as max.
		/// </summary>
		public bool IsDoctorAtMaxLevel( string doctorId )
		{
			return GetDoctorLevel( doctorId ) >= tuning.doctors.UpgradeRequirements[ GetDoctorRarity( doctorId ) ].Count-1;
		}

		public class DoctorDefById : System.Collections.ObjectModel.KeyedCollection< string, DoctorDefContainer >
		{
			protected override string GetKeyForItem( DoctorDefContainer item )
			{
         		return item.id;
     		}
		}
		
		public struct DoctorDefContainer
		{
			public string id;
			public DoctorsTuningData.DoctorDef doctor;
		}

		public bool CanAffordCurrencyForUpgrade( string doctorId )
		{
			bool currency, doctors;
			CanAffordUpgrade( doctorId, out currency, out doctors );
			return currency;
		}

		public bool CanAffordDoctorsForUpgrade( string doctorId )
		{
			bool currency, doctors;
			CanAffordUpgrade( doctorId, out currency, out doctors );
			return doctors;
		}

		public bool CanAffordUpgrade( string doctorId )
		{
			bool currency, doctors;
			CanAffordUpgrade( doctorId, out currency, out doctors );
			return currency && doctors;
		}		

		/// <summary>
		/// Both outputs are false for a doctor that is not owned or for the -1 sentinel. With
		/// useDoctorUpgradeToken, the tuned requirement is replaced by zero duplicates and a price
		/// of one DoctorUpgradeToken. Because that replacement happens before the sentinel test, it
		/// applies even past the end of the table; for example, holding one token gives true for
		/// both.
		/// </summary>
		public void CanAffordUpgrade( string doctorId, out bool currency, out bool duplicateDoctors, bool useDoctorUpgradeToken = false )
		{
			DoctorsStateData.Doctor doctor;		
			if( !gs.Doctors.Owned.TryGetValue( doctorId, out doctor ) )
			{
				currency = false;
				duplicateDoctors = false;
				return;
			}
			
			DoctorsTuningData.DoctorDef doctorDef = tuning.doctors.Doctors[ doctorId ];
			DoctorsTuningData.LevelUpgradeRequirements levelReq = GetDoctorLevelUpgradeRequirements( doctorId );
			if( useDoctorUpgradeToken )
			{
				levelReq = new DoctorsTuningData.LevelUpgradeRequirements(); 
				levelReq.Duplicates = 0; 
				levelReq.Price = new CurrencyDict( "DoctorUpgradeToken", 1 );
			}
			if( levelReq.Duplicates != -1 )
			{
				currency = gs.Currency.balance.SufficientFunds( levelReq.Price );
				duplicateDoctors = levelReq.Duplicates <= doctor.Duplicates; 
				return;
			}
			currency = false;
			duplicateDoctors = false;	
		}
		#endregion

		#region Deck Functions

		/// <summary>
		/// Averages the active-deck levels using Math.Round, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		internal int GetDeckAverageLevel()
		{
			int deckLevel = 0;
			List< string > doctors = ActiveDeckDoctors();
			
			foreach( var doctor in doctors )
			{
				deckLevel += GetDoctorLevel( doctor );
			}
			
			return (int)System.Math.Round( deckLevel / (float)doctors.Count );
		}
		
		/// <summary>
		/// Every loadout id must be among the active-deck doctors; an empty loadout passes.
		/// </summary>
		internal bool HasDoctorsInActiveDeck( string[] userLoadout )
		{
			List< string > doctors = ActiveDeckDoctors();
			for( int i = 0; i < userLoadout.Length; i++ )
			{
				if( !doctors.Contains( userLoadout[ i ] ) )
				{
					return false;
				}
			}
			return true;
		}
		#endregion




			#region New Doctors Functions
		
		public List<string> GetNewDoctors()
		{
			return gs.Doctors.NewDoctors;
		}
		
		/// <summary>
		/// Counts owned doctors of this colour that are also marked new; Intersect drops repeats,
		/// so each doctor counts once. The colour scan is skipped when no doctors are marked new.
		/// </summary>
		public int GetNewDoctorsCount(Match3.CandyColor color)
		{
			int count = 0;
			var newDocs = gs.Doctors.NewDoctors;
			if( newDocs.Count > 0 )
			{
                var allColorDocs = GetAllOwnedDoctorsOfType( color );
                count = System.Linq.Enumerable.Intersect( newDocs, allColorDocs ).Count();
            }
			return count;
		}

		public bool IsNewDoctor(string doctorId) 
		{ 
			return gs.Doctors.NewDoctors.Contains(doctorId);
		}
		
		#endregion

		#region RankFunctions
			/// <summary>
			/// Sums the levels of all owned doctors.
			/// </summary>
			public int GetTotalDoctorLevels( )
		{
			int total = 0;
			foreach( var doctor in gs.Doctors.Owned.Keys )
			{
				total += GetDoctorLevel( doctor );
			}
			return total; 
		}
		#endregion

	}
}
