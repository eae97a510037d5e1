using System.Linq;
using System.Reflection;

namespace DiffSnapshotLib
{
    /// <summary>
    /// A row that DiffDataSnapshot can compare between two passes: idx names the row, IsDataSame
    /// tells whether its data changed.
    /// </summary>
    public interface IDiffSnapshotable<T>
    {
        T idx { get; }

        bool IsDataSame(IDiffSnapshotable<T> other);
    }

    public static class DiffSnapshotExtensions
    {
        /// <summary>
        /// True when every public readable instance property of the two objects holds equal values.
        /// </summary>
        public static bool ArePropertiesEqual<T>(this T self, T other)
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .All(p => Equals(p.GetValue(self), p.GetValue(other)));
        }
    }
}
