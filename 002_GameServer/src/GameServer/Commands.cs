using System;
using GameServer.Util;

namespace GameServer {
  /// BaseCommand serves as a simple common root for commands, which are distinguished as generic ResultCommand<TRESULT> and
  /// non-return Command types
  /// The data flow pipeline involves serializing commands onto the event stream which get deserialized and executed in the background
  /// unless the command invokes a 'Result' which do not undergo serialization pipeline...rather just operate on the state..and return the value
  public abstract class BaseCommand {
    public DateTime commandTime;
    /// <summary>
    /// Stamped when the object is constructed, not when Execute runs.
    /// </summary>
    public BaseCommand() { commandTime = ServerTime.UtcNow; }
  }
  
  /// Command is the most simple type of command - it only has the side effect of changing GameState
  public abstract class Command : BaseCommand {
    /// <summary>
    /// Execute the command against the GameState and parameter values
    /// </summary>
    /// <param name="gs">the GameState instance to be updated</param>
    /// <param name="context">any required external context</param>
    abstract internal void Execute(GameStateData gs, CommandContext context);
  }
  
  /// result-returning command
  public abstract class ResultCommand<TRESULT> : BaseCommand { 
    ///<summary> /// execute the command against various parameter inputs, returning result.
    ///  Currently only used for reducing RNG requests in the explore flow </summary>
    /// <param name="gs">the GameState instance to execute against</param>
    /// <param name="context">the Random instance to use</param>
    /// <returns>the [INT] integer in the form of a generic, result of the command</returns>
    abstract internal TRESULT Execute(GameStateData gs, CommandContext context);
  }
  
  /// return-value-by-ref command
  public abstract class ResultRefCommand<TRESULT> : BaseCommand { 
    ///<summary> /// faster (less overheady) version of result-returning command.  good for DB reads where we don't want serializable commands but still care about the game logic code
    ///  Currently only used for reducing RNG requests in the explore flow </summary>
    /// <param name="gs">the GameState instance to execute against</param>
    /// <param name="context">the Random instance to use</param>
    /// <param name="result">the value to update by reference</param>
    /// <returns>the [INT] integer in the form of a generic, result of the command</returns>
    abstract internal void Execute(GameStateData gs, CommandContext context, ref TRESULT result);
  }
}
