/// <summary>
/// Level of a line in the on-screen debug log; it picks the line's colour.
/// </summary>
public enum DebugLogType {
	Normal,
	Warning,
	Error
}
