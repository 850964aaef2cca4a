/*
 * Memoizes the latest result of func for a single object and parameter pair. CachedData recomputes
 * only when the pair differs from the stored one. IsNew always recomputes and reports whether the
 * result itself changed, and Data bypasses the cache.
 */
using System;

namespace Evrerel.MathLib
{
    /// <summary>
    /// Like Cache, but the kept result belongs to both the object and the parameter, so a call for
    /// another object computes anew.
    /// </summary>
    public class CacheEx<O, T, R> : ICacheData<O, T, R>
        where T : IEquatable<T>
        where R : IEquatable<R>
    {
        public CacheEx(Func<O, T, R> func)
        {
            this.func = func;
        }

        public R CachedData(O obj, T param)
        {
            // Equals(obj, eqObj) is object.Equals, so two nulls match and any other objects are
            // compared by their own Equals.
            if (!hasResult || !param.Equals(eqParam) || !Equals(obj, eqObj))
            {
                eqObj = obj;
                eqParam = param;
                result = func(obj, param);
                hasResult = true;
            }
            return result;
        }

        public bool IsNew(O obj, T param)
        {
            // IsNew compares results, not arguments: when a different parameter yields an equal
            // result it returns false and leaves the stored pair unchanged.
            var r = func(obj, param);
            if (!hasResult || !r.Equals(result))
            {
                eqObj = obj;
                eqParam = param;
                result = r;
                hasResult = true;
                return true;
            }
            return false;
        }

        public R Data(O obj, T param)
        {
            // Neither reads nor updates the stored result.
            return func(obj, param);
        }

        /// <summary>
        /// Until the first computation the defaults of eqObj and eqParam never count as a match, so
        /// the first call always runs func.
        /// </summary>
        private bool hasResult;
        private O eqObj;
        private T eqParam;
        private Func<O, T, R> func;
        private R result;
    }
}
