using System;
using System.Collections.Generic;

namespace Beldero.Utils
{
    /// <summary>
    /// Watches a value fed to it with Update and calls onChange when the value differs from the
    /// one before; the first value counts as a change unless it is default(T).
    /// </summary>
    public class ChangeListener<T>
    {
        private readonly Action onChange;
        private T value;

        public ChangeListener(Action onChange)
        {
            this.onChange = onChange;
        }

        public void Update(T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(value, newValue))
            {
                return;
            }
            value = newValue;
            if (onChange != null)
            {
                onChange();
            }
        }
    }
}
