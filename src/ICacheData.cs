/// <summary>
/// Declares CachedData and Data, each of which maps a T to an R.
/// </summary>
public interface ICacheData<T, R>
{
    R CachedData(T obj);
    R Data(T obj);
}
