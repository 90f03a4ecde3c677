/*
 * Holds one game state and one CommandContext and passes both to each command it executes. Its
 * overloads cover commands that return nothing, commands that fill a caller-supplied ref result,
 * and commands that return a value.
 */
using dortelor.tech;

namespace GameServer
{
	public class CommandSystem
	{
		private CommandContext context;
		private GameStateData gs;

		public CommandSystem( GameStateData gs, CommandContext context )
		{
			this.context = context;
			this.gs = gs;
		}

		public void Execute( Command command )
		{
			command.Execute( gs, context );
		}

		public void Execute< TRESULT >( ResultRefCommand< TRESULT > command, ref TRESULT result ) where TRESULT : new()
		{
			command.Execute( gs, context, ref result );
		}

		public TRESULT Execute< TRESULT >( ResultCommand< TRESULT > command )
		{
			return command.Execute( gs, context );
		}
	}
}
