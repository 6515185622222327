/// <summary>
/// One line of the on-screen debug log.
/// </summary>
public class LogObj {
	public DebugLogType lv;
	public string msg;
}
