using MonoGame.FourEngine.Pooling;
using System.Collections.Generic;

namespace Raycast.Win32
{
    /// <summary>
    /// A pool of instances of the same type, that implementes the <see cref="IRecyclable"/> interface.
    /// </summary>
    /// <typeparam name="T">The type of the instances contained in the pool.</typeparam>
    public static class RecyclePool<T> where T : IRecyclable, new()
    {
        private static IReadOnlyList<T> Collection;

        private static int Capacity;

        private static int Index;

        /// <summary>
        /// Initializes the pool for the first time.
        /// </summary>
        /// <param name="capacity">The number of instances of the type contained in the pool.</param>
        public static void Init(int capacity)
        {
            // Old instances are recycled only when the capacity changes; calling Init again with
            // the same capacity simply drops them for new ones.
            if (Collection != null && Capacity != capacity)
            {
                foreach (var i in Collection)
                {
                    i.Recycle();
                }
            }

            Capacity = capacity;
            Index = 0;

            List<T> list = new List<T>(capacity);

            for (int i = 0; i < capacity; i++)
            {
                list.Add(new T());
            }

            Collection = list.AsReadOnly();
        }

        /// <summary>
        /// Gets an instance contained in the pool.
        /// </summary>
        /// <returns>An instance of type <see cref="T"/>.</returns>
        public static T Get()
        {
            // The pool is a ring: Get always returns an instance and recycles the oldest one even
            // while it is still in use, so capacity limits how many can be alive at once. Init
            // must run first.
            T value = Collection[Index];
            value.Recycle();
            Index += 1;

            // With capacity 100, the 101st call returns the same instance as the first.
            if (Index >= Capacity)
            {
                Index = 0;
            }

            return value;
        }
    }
}
