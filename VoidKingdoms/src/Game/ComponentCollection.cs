/*
 * Keeps components of a class type in a list in insertion order and skips duplicates. Adding and
 * removing raise their events only after the list has changed, and only when it really changed.
 * Lookups by type scan that list and return the first match, so an earlier component wins over a
 * later one of the same type. The generic add methods build the component with its parameterless
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// The behaviours owned by a unit or an item, in the order they were added, each at most once.
    /// A component is in the collection before ComponentAdded is raised and out of it before
    /// ComponentRemoved is raised.
    /// </summary>
    public class ComponentCollection<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> components = new List<T>();

        public event Action<T> ComponentAdded;
        public event Action<T> ComponentRemoved;

        public int Count => components.Count;

        public void AddComponent(T component)
        {
            // List.Contains uses the component's equality, so adding an instance that is already
            // held is silently ignored and raises no event.
            if (components.Contains(component))
                return;

            components.Add(component);
            ComponentAdded?.Invoke(component);
        }

        public TC AddComponent<TC>() where TC : T, new()
        {
            var component = new TC();
            AddComponent(component);
            return component;
        }

        public bool RemoveComponent(T component)
        {
            // Remove returns false for an absent component, so ComponentRemoved fires only for one
            // that was really held.
            if (!components.Remove(component))
                return false;

            ComponentRemoved?.Invoke(component);
            return true;
        }

        /// <summary>
        /// Returns null when there is no match, because TC's default is used.
        /// </summary>
        public TC GetComponent<TC>() => components.OfType<TC>().FirstOrDefault();

        /// <summary>
        /// IsInstanceOfType also matches subclasses and implemented interfaces, not only the exact
        /// type.
        /// </summary>
        public T GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public TC GetRequiredComponent<TC>(bool addIfMissing = false) where TC : T, new()
        {
            var component = GetComponent<TC>();

            if (component is not null)
                return component;

            // With addIfMissing a new TC is added instead, which raises ComponentAdded before it
            // is returned.
            if (!addIfMissing)
                throw new InvalidOperationException($"Required component missing: {typeof(TC).Name}");

            return AddComponent<TC>();
        }

        public bool HasComponent<TC>() where TC : T => components.OfType<TC>().Any();

        public bool HasComponent(T component) => components.Contains(component);

        public TC[] GetComponents<TC>() where TC : T => components.OfType<TC>().ToArray();

        public void RemoveComponents<TC>() where TC : T
        {
            // GetComponents copies the matches into an array first, so removing them does not
            // change the list being iterated. Each removal raises ComponentRemoved.
            foreach (var component in GetComponents<TC>())
                RemoveComponent(component);
        }

        /// <summary>
        /// This enumerates the live list, so adding or removing a component during a foreach makes
        /// List's enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => components.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
