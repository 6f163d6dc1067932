/// <summary>
/// Mutable holder for a latitude and longitude pair, both stored as doubles.
/// </summary>
public sealed class Coordinates
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
