/*
 * Wraps a function of an object and a parameter so that calls with an equal parameter reuse the
 * last result. CachedData and IsNew share that stored result, while Data always recomputes and
 * leaves it untouched.
 */
using System;

namespace Evrerel.MathLib
{
    public class Cache<O, T, R> : ICacheData<O, T, R>
        where T : IEquatable<T>
        where R : IEquatable<R>
    {
        public Cache(Func<O, T, R> func)
        {
            this.func = func;
        }

        public R CachedData(O obj, T param)
        {
            // Only the parameter is compared, so a changed obj with an equal param still returns
            // the earlier result.
            if (!hasResult || !param.Equals(eqParam))
            {
                hasResult = true;
                eqParam = param;
                result = func(obj, param);
            }
            return result;
        }

        public bool IsNew(O obj, T param)
        {
            // Always calls func. If CachedData has not run yet, the comparison is against the
            // default value of R.
            var r = func(obj, param);
            if (!r.Equals(result))
            {
                result = r;
                return true;
            }
            return false;
        }

        public R Data(O obj, T param)
        {
            return func(obj, param);
        }

        private T eqParam;
        private Func<O, T, R> func;
        private R result;
        private bool hasResult;
    }
}
