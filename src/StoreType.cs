/// <summary>
/// The store a build is published to.
/// </summary>
public enum StoreType
{
	iOS,
	Google,
	Amazon,
	Samsung,
	WindowsPhone,
	Windows8
}
