/// <summary>
/// Event classes derived from EventManager.BaseEvent for in-game tutorial hooks. Only
/// SkillChargedEvent carries data: the booster type that charged.
/// </summary>
public class PerformMoveEvent : EventManager.BaseEvent
{

}

public class MoveCompletedEvent : EventManager.BaseEvent
{

}

public class ColorBombTappedEvent : EventManager.BaseEvent
{

}

public class SkillChargedEvent : EventManager.BaseEvent
{
    public SkillChargedEvent(Match3.BoosterType boosterType) => BoosterType = boosterType;
    public Match3.BoosterType BoosterType { get; }
}

public class SkillActivatedEvent : EventManager.BaseEvent
{

}
