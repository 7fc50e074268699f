/// <summary>
/// Store values: std is 0 and google is 1.
/// </summary>
public enum CyreDorStore {
    std, google
}
