namespace Mage
{
    /// <summary>
    /// The toolkit's log. Files alias Debug to it; no member is called yet.
    /// </summary>
    public static class MgDebug
    {
    }
}
