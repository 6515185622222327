/// <summary>
/// A component that is set up by an explicit Init call rather than by Unity's messages alone.
/// </summary>
public interface IInitializable {
	void Init();
}
