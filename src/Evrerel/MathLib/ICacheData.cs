namespace Evrerel.MathLib
{
  public interface ICacheData<O, T, R> // O - cached object, T - parameters type, R - cache type
  {
    R CachedData(O obj, T param);
    R Data(O obj, T param);
    bool IsNew(O obj, T param);
  }
  
  public enum Curve
  {
    NonLinear,
    Linear,
  }
}
