/// <summary>
/// Brand values, numbered 0 to 3 in declaration order.
/// </summary>
public enum CyreDorBrand {
    MAGE, BELDERO, TALNETOR, PUBLISHER
}
