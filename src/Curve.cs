/// <summary>
/// Picks between a non-linear and a linear curve; NonLinear is 0, the default value.
/// </summary>
public enum Curve
{
    NonLinear,
    Linear
}
