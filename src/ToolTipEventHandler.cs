/// <summary>
/// The handler type that ToolTipEvent.HandleEvent calls with the event's Parameter.
/// </summary>
public delegate void ToolTipEventHandler(object _obj);
