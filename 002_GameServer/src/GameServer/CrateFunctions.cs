/*
 * Manages timed crate queues for each crate type: crates build up in a queue as wait time passes,
 * up to a tuned size, and are opened from the front. Per-player state (each type's queue of crate
 * keys, the prevTime anchor, the opened count, mission progress) lives in GameStateData's Crates,
 * and the limits come from tuning.crates. CanAddCrate and GetCratesToAddCount decide how many
 * crates are due, AddCrates appends them and moves the anchor, and OpenCrateHelper grants the
 * front crate. GetCrateKey chooses which key to add, following a fixed schedule before falling
 * back to a per-division key.
 */
using System;

namespace GameServer
{
	public struct CrateFunctions
	{
		private GameStateData gs; 
		private TuningData tuning;

		public CrateFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}

		public static CrateFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new CrateFunctions( gs, tuning );
		}

		#region Crate Add/Open

			/// <summary>
			/// Appends every due crate with the same key and sets prevTime to the current time
			/// minus the leftover ticks, so partial progress toward the next crate carries over.
			/// The leftover is measured before the queue-size clamp, so the anchor advances by
			/// every elapsed wait period even when fewer crates fit. The assert expects at least
			/// one crate to be due.
			/// </summary>
			internal int AddCrates( CommandContext context, DateTime time, string crateType, string crateKey )
		{
			CrateStateData crateData = gs.Crates;  
			int cratesToAdd; 
			long time_remainder;
			GetCratesToAddCount( crateType, time, out cratesToAdd, out time_remainder );
			GameServer.Util.Debug.Assert( cratesToAdd > 0, "No crates to add!" );
			for( int i = 0; i < cratesToAdd; ++i )
			{
				crateData.CrateQueues[ crateType ].crates.Add( crateKey );
			}
			crateData.CrateQueues[ crateType ].prevTime = new DateTime( time.Ticks - time_remainder ); 
			return cratesToAdd; 
		}

		public string GetCrateKeyForDivision( string crateType, int division )
		{
			return tuning.crates.CrateTypes[ crateType ].ByDivision[ division ];
		}

		/// <summary>
		/// The first crates of a type follow CrateSchedule in order, indexed by openedCrateCount;
		/// once that list is used up, the key comes from the division table. Example: a three-entry
		/// schedule covers opens 0 to 2, and the fourth crate uses ByDivision[division].
		/// </summary>
		public string GetCrateKey( string crateType, int division )
		{
			
			int cratesOpened = gs.Crates.CrateQueues[ crateType ].openedCrateCount;

			if( cratesOpened < tuning.crates.CrateSchedule[ crateType ].Count )
			{
				return tuning.crates.CrateSchedule[ crateType ][ cratesOpened ];
			}
			
			return GetCrateKeyForDivision( crateType, division );
		}

		/// <summary>
		/// Returns the position of the first queued crate with this key, or -1 when none matches.
		/// </summary>
		public int GetQueueIndex( string crateType, string crateKey ) 
		{
			CrateStateData crateData = gs.Crates;
			int count = crateData.CrateQueues[ crateType ].crates.Count;
			int queueIndex = -1; 	
			for( int i = 0; i < count; ++i )
			{
				if( crateData.CrateQueues[ crateType ].crates[ i ] == crateKey )
				{
					queueIndex = i; 
					break; 
				}
			}
			return queueIndex;
		}

		/// <summary>
		/// Always opens the crate at index 0, so the queue must not be empty. The fullness test
		/// runs before RemoveAt: if the queue was full, prevTime is reset to the command time so
		/// that accrual restarts when a slot frees up. Incrementing openedCrateCount moves
		/// GetCrateKey forward through the schedule.
		/// </summary>
		internal void OpenCrateHelper( CommandContext context, DateTime commandTime, string crateType, ref GrantedRewards grantedRewards )
		{
			CrateStateData.Crates crates = gs.Crates.CrateQueues[ crateType ];
			string crateKey = crates.crates[ 0 ];
			RewardFunctions.GrantOpenCrate( gs, context, crateKey, ref grantedRewards );

			// this was the anchor that previously ticked off the time after scheduled crate role events
			// With new Free <-> Normal crate logic, anchor is now when the crate rolls off the full queue...
			// which is what happens below
			if(tuning.crates.CrateTypes[crateType].QueueSize == gs.Crates.CrateQueues[ crateType ].crates.Count )
			{
				crates.prevTime = commandTime;
			}

			crates.openedCrateCount++; 
			crates.crates.RemoveAt( 0 );
		}

		/// <summary>
		/// Splits the time elapsed since prevTime into whole wait periods, then clamps that count
		/// to the free slots. Example: 25 minutes elapsed with a 10-minute wait and a queue of 3
		/// with 2 used gives 2 periods and a 5-minute remainder, and count becomes 1. The remainder
		/// comes from the unclamped count.
		/// </summary>
		public void GetCratesToAddCount( string crateType, DateTime currentTime, out int count, out long remainder )
		{
			CrateStateData crateData = gs.Crates; 
			CrateTuningData tuningData = tuning.crates;
			count = 0;
			var prevTime = crateData.CrateQueues[ crateType ].prevTime;
			TimeSpan timeDiff = currentTime - prevTime;
			TimeSpan waitTime = tuningData.CrateTypes[ crateType ].WaitTime;
			count = (int)( timeDiff.Ticks / waitTime.Ticks ); 
			remainder =  timeDiff.Ticks - ( count * waitTime.Ticks );
			int currentMaxSlots = tuningData.CrateTypes[ crateType ].QueueSize;
			int used = crateData.CrateQueues[ crateType ].crates.Count; 
			count = Math.Min( count, currentMaxSlots - used ); 
		}

		public int GetCrateMaxQueueSize( string crateType )
		{
			CrateTuningData tuningData = tuning.crates;
			return tuningData.CrateTypes[ crateType ].QueueSize;
		}

		public int GetCrateCurrentQueueSize( string crateType )
		{
			CrateStateData crateData = gs.Crates;
			return crateData.CrateQueues[ crateType ].crates.Count;
		}


		public int GetAvailableCrateSlots( string crateType )
		{
			return GetCrateMaxQueueSize( crateType ) - GetCrateCurrentQueueSize( crateType );
		}

		/// <summary>
		/// Compares the queued count with the tuned queue size.
		/// </summary>
		public bool IsCrateSlotAvailable( string crateType, System.DateTime currentTime )
		{
			CrateTuningData tuningData = tuning.crates; 
			CrateStateData crateData = gs.Crates;
			int maxQueueSize = tuningData.CrateTypes[ crateType ].QueueSize;
			int count = crateData.CrateQueues[ crateType ].crates.Count; 
			return count < maxQueueSize; 
		}

		public long GetTimeUntilNextCrate( string crateType, System.DateTime currentTime )
		{
			return GetTimeUntilNextCrate( crateType, currentTime, DateTime.MinValue );
		}

		/// <summary>
		/// Returns wait time minus elapsed ticks, so a negative value means the next crate is
		/// overdue. Passing DateTime.MinValue means no override, and the stored prevTime is used
		/// instead.
		/// </summary>
		public long GetTimeUntilNextCrate( string crateType, System.DateTime currentTime, System.DateTime prevTime ) 
		{
			CrateStateData crateData = gs.Crates; 
			CrateTuningData tuningData = tuning.crates;
			if( prevTime == DateTime.MinValue )
			{
				prevTime = crateData.CrateQueues[ crateType ].prevTime;
			}
			TimeSpan timeDiff = currentTime - prevTime;
			TimeSpan waitTime = tuningData.CrateTypes[ crateType ].WaitTime;
			return waitTime.Ticks - timeDiff.Ticks; 
		}

		/// <summary>
		/// Reports mission crate progress as a fraction of its target, with progress and target
		/// also returned as outputs; when no mission state exists, all three are zero.
		/// </summary>
		public float GetDestructionCrateProgress( out int progress, out int target ) 
		{
			CrateStateData crateData = gs.Crates;
			CrateTuningData tuningData = tuning.crates;

			CrateStateData.MissionCrateState missionState = crateData.MissionCrate; 

			if( missionState != null )
			{
				progress = missionState.Progress;
				target = missionState.Target;
				return (float)missionState.Progress / missionState.Target; 
			}

			progress = 0;
			target = 0;
			return 0.0f; 
		}
		
		public bool IsDestructionCrateActive()
		{
			return GetCrateCurrentQueueSize( "Destruction" ) > 0;
		}
		
		
		/// Given the type, how many crates are ready to be opened?
		public int GetReadyCrateCount( string crateType )
		{
			// Free crates count as many as are queued, while a Destruction crate always counts as
			// one without checking progress; any other type asserts and returns 0.
			int count = 0; 
			switch( crateType )
			{
				case "Free":
					count = GetCrateCurrentQueueSize( crateType ); 
					break; 
				case "Destruction":
					count = 1; 
					break; 
				default:
					GameServer.Util.Debug.Assert( false, string.Format("Unknown crate type '{0}'", crateType) );
					break; 
			}
			return count; 
		}
		
		/// Generic check if we can open a crate type. 
		public  bool CanOpenCrateType( string crateType )
		{
			switch( crateType )
			{
				case "Free":
					return CanOpenFreeCrate();
				case "Destruction":
					return CanOpenDestructionCrate(); 
			}
			GameServer.Util.Debug.Assert( false, string.Format( "Unknown crate type '{0}'", crateType ) );
			return false; 
		}

		///Destruction specific crate check
		public bool CanOpenDestructionCrate()
		{
			// Needs a queued Destruction crate and mission progress at or above its target; if
			// either is missing, the result is false.
			if( IsDestructionCrateActive() )
			{
				CrateStateData crateData = gs.Crates;
				CrateTuningData tuningData = tuning.crates;
				CrateStateData.MissionCrateState missionState = crateData.MissionCrate; 
				if( missionState != null )
				{
					return missionState.Progress >= missionState.Target;
				}
			}
			return false; 
		}

		///Free specific crate check
		public bool CanOpenFreeCrate()
		{
			// Any queued Free crate can be opened, whatever the wait time.
			return GetCrateCurrentQueueSize( "Free" ) > 0;
		}

		/// <summary>
		/// Three gates in order: a free slot, the next crate strictly overdue (a remaining time of
		/// exactly zero fails), and at least one whole period counted.
		/// </summary>
		public bool CanAddCrate( string crateType, System.DateTime serverTime )
		{
			if( IsCrateSlotAvailable( crateType, serverTime ) )
			{
				if( GetTimeUntilNextCrate( crateType, serverTime ) < 0 )
				{
					long remainder;
					int count; 
					GetCratesToAddCount( crateType, serverTime, out count, out remainder );
					return count > 0;
				}
			}
			return false; 
		}

		#endregion

		#region Crate Content
		
		public string GetCrateIconAssetId( string crateKey )
		{
			// Unknown crate keys give an empty string instead of a lookup failure.
			if( tuning.crates.Crates.ContainsKey( crateKey ) )
			{
				return tuning.crates.Crates[ crateKey ].IconAsset;
			}
			return "";
		}
		#endregion
	}
}
