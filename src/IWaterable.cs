/// <summary>
/// NewPlayer implements these: EnterWater starts swimming and drops skateboard and glider.
/// </summary>
public interface IWaterable {
    void EnterWater();
    void ExitWater();
}
