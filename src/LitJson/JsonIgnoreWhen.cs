using System;

namespace LitJson {

	// When a JsonIgnore field or property is skipped.
	[Flags]
	public enum JsonIgnoreWhen
	{
		Serializing = 1,
		Deserializing = 2
	}
}
