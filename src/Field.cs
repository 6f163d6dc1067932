/// <summary>
/// Wraps one string fixed at construction, which ToString returns unchanged.
/// </summary>
public class Field
{
	private readonly string parameter;

	public Field(string parameter) {
		this.parameter = parameter;
	}

	public override string ToString() {
		return parameter;
	}
}
