// Stand-in for MyBox, a Unity package that no registry serves: not its code, only the members that the
// scripts call.
using System;

namespace MyBox
{
    /// <summary>
    /// Editor-only: shows the field while fieldToCheck (or its inverse) is true, or equals one of
    /// compareValues when they are given. It changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConditionalFieldAttribute : Attribute
    {
        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
        {
        }
    }

    public static class CollectionExtensions
    {
        public static T GetRandom<T>(this T[] collection) => collection[UnityEngine.Random.Range(0, collection.Length)];
    }
}
