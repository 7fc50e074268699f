namespace Beldero.Utils
{
    /// <summary>
    /// A value in a reusable box, to hand to code that takes an object without a new allocation.
    /// </summary>
    public class Boxed<T>
    {
        public T Value;
    }
}
