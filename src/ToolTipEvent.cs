/// <summary>An event that goes with a tooltip; HandleEvent calls its handlers with Parameter.</summary>
public class ToolTipEvent
{
	public object Parameter;

	public event ToolTipEventHandler EventHandler;

	public void HandleEvent()
	{
		EventHandler?.Invoke(Parameter);
	}
}
