using System.Collections.Generic;

namespace Beldero.Utils
{
    /// <summary>
    /// A free list of reusable objects. Take hands out a released item that the gate accepts for
    /// the arguments, or a new one; Release puts an item back, hidden when hideReleased is set.
    /// Free items beyond maxFree are destroyed down to keepShare of maxFree, never below minFree;
    /// with forceReuse, a free item the gate refuses is rebuilt rather than a new one created.
    /// </summary>
    public class Pool<T> where T : class
    {
        /// <summary>
        /// How the pool makes, shows, hides and destroys its items. Show returns null to refuse
        /// an item unless force is set.
        /// </summary>
        public abstract class Gate
        {
            public abstract T Create(object args = null);
            public virtual T Show(T item, object args = null, bool force = false) { return item; }
            public virtual void Hide(T item) { }
            public virtual void Destroy(T item) { }
        }

        private readonly Gate gate;
        private readonly List<T> free = new List<T>();
        private readonly int minFree;
        private readonly float maxFree;
        private readonly bool hideReleased;
        private readonly bool forceReuse;
        private readonly float keepShare;

        public string Name { get; private set; }

        public Pool(Gate gate, string name, int minFree, float maxFree, bool hideReleased, bool forceReuse, float keepShare)
        {
            this.gate = gate;
            Name = name;
            this.minFree = minFree;
            this.maxFree = maxFree;
            this.hideReleased = hideReleased;
            this.forceReuse = forceReuse;
            this.keepShare = keepShare;
        }

        public T Take(object args = null)
        {
            for (int i = free.Count - 1; i >= 0; i--)
            {
                // Engine objects destroyed by a scene change while free are dropped.
                if (free[i] is UnityEngine.Object destroyed && destroyed == null)
                {
                    free.RemoveAt(i);
                    continue;
                }
                var item = gate.Show(free[i], args, false);
                if (item != null)
                {
                    free.RemoveAt(i);
                    return item;
                }
            }
            if (forceReuse && free.Count > 0)
            {
                var item = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
                return gate.Show(item, args, true);
            }
            return gate.Create(args);
        }

        /// <summary>
        /// Returns default, for the caller to clear its reference with.
        /// </summary>
        public T Release(T item)
        {
            if (item == null)
            {
                return default(T);
            }
            if (hideReleased)
            {
                gate.Hide(item);
            }
            free.Add(item);
            if (free.Count > maxFree)
            {
                int keep = System.Math.Max(minFree, (int)(maxFree * keepShare));
                while (free.Count > keep)
                {
                    gate.Destroy(free[0]);
                    free.RemoveAt(0);
                }
            }
            return default(T);
        }
    }
}
