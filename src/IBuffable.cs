/// <summary>
/// Contract for objects whose short health can be set by property or SetHealth, with a read-only
/// maximum.
/// </summary>
public interface IBuffable
{
    short Health { get; set; }
    short HealthMax { get; }
    void SetHealth(short health);
}
