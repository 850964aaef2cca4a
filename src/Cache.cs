/*
 * Wraps a function so its result is memoized under one of three rules: recompute once per rendered
 * frame, once per change of the navigator's JD value, or only when IsNew detects a different
 * result. CachedData returns the memo and Data always calls the function directly. The argument is
 * never part of the cache key, so a different obj in the same frame or JD returns the earlier
 * result.
 */
using System;
using UnityEngine;

public class CacheFrame<T, R> : ICacheData<T, R>
{
	public CacheFrame (Func<T, R> func)
    {
		this.func = func;
    }

	#region ICacheData implementation

	public R CachedData (T obj)
    {
		int currFrame = Time.frameCount;

		if (currFrame != frameCount)
        {
			frameCount = currFrame;
			result = func (obj);
        }

		return result;
    }

	public R Data (T obj)
    {
		return func (obj);
    }
    #endregion

	private Func<T, R> func;
	private R result;
	/// <summary>
	/// Time.frameCount is never negative, so -1 forces the first CachedData call to run func.
	/// </summary>
	private int frameCount = -1;

}

public class CacheJD<T, R> : ICacheData<T, R>
{
	public CacheJD (Func<T, R> func)
	{
		this.func = func;
	}
	#region ICacheData implementation
	public R CachedData (T obj)
    {
		double currJD = Evrerel.StarWalk.SkyCore.navigator.JD;

		if (currJD != JD)
		{
			JD = currJD;
			result = func (obj);
		}

		return result;
    }
	public R Data (T obj)
    {
		return func (obj);
    }
    #endregion
	
	private Func<T, R> func;
	private R result;
    private double JD = -1.0;
}


public class CacheChanged<T, R> : ICacheData<T, R> where R : IEquatable<R>
{

	public CacheChanged (Func<T, R> func)
	{
		this.func = func;
	}
	
	public bool IsNew(T obj)
    	{
		 R newResult = func (obj);
		 if (!newResult.Equals (result))
		 {
		 	result = newResult;
		 	return true;
		 }
		 return false;
    	}

	#region ICacheData implementation
	/// <summary>
	/// Returns default(R) until IsNew has reported a change at least once, since only IsNew stores
	/// a result.
	/// </summary>
	public R CachedData (T obj)
    {
		return result;
    }
    public R Data (T obj)
    {
		return func (obj);
    }
    #endregion

	private Func<T, R> func;
	private R result;
}
