// Stand-in for the MahApps.Metro tree search extension: only FindChildren, as this project calls it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        /// <summary>
        /// Every descendant of type T below source in the logical tree, depth first.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source) where T : DependencyObject
        {
            foreach (var child in LogicalTreeHelper.GetChildren(source).OfType<DependencyObject>())
            {
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var descendant in child.FindChildren<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
