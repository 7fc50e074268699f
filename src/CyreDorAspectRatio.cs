/// <summary>
/// Screen aspect buckets that layouts can key their offsets on; the files name only the catch-all.
/// </summary>
public enum CyreDorAspectRatio {
    AspectOthers
}
