/*
 * Bundles tuning data with an hhRandom built from the given seed, for commands to use when they
 * execute.
 */
using dortelor.tech;

namespace GameServer
{
	public class CommandContext
	{
		public TuningData tuning;
		public hhRandom r;

		public static CommandContext Create( int seed, TuningData tuning )
		{
			return new CommandContext
				{
					r = new hhRandom( seed ),
					tuning = tuning
				};
		}
	}
}
