/*
 * Extension tests for whether a sequence has no elements, or no element that matches a predicate;
 * both stop enumerating at the first hit.
 */
namespace Ixmeno {
    
    
    /// <summary>
    /// Defines the Dorsator extensions.
    /// </summary>
    public static class Extensions {
        
        public static bool IsEmpty<T>(this System.Collections.Generic.IEnumerable<T> enumerable) {
            foreach (T value in enumerable) {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Returns true when no element passes the predicate, so an empty sequence also gives true.
        /// </summary>
        public static bool IsEmpty<T>(this System.Collections.Generic.IEnumerable<T> enumerable, System.Func<T, bool> predicate) {
            foreach (T val in enumerable) {
                if (predicate.Invoke(val)) {
                    return false;
                }
            }
            return true;
        }
    }
}
