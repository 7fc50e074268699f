/// <summary>
/// Three values, numbered 0 to 2 in declaration order.
/// </summary>
public enum CyreDorType {
    free, freemium, paid
}
